using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace InstrumentAI.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification, message boxes and the main window's status
    /// line.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Sets the field and raises PropertyChanged; true only when the value changed.</summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        protected void ShowError(string message, string title = "Ошибка")
            => MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);

        protected void ShowWarning(string message, string title = "Внимание")
            => MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);

        protected void ShowInfo(string message, string title = "Информация")
            => MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);

        protected bool Confirm(string message, string title = "Подтверждение")
            => MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

        /// <summary>Status line text; without a message, a short count of what is listed.</summary>
        protected void UpdateStatusBar(int count, string what, string? message = null)
            => PostStatus(message ?? $"Всего {what}: {count}");

        /// <summary>
        /// Puts the text into StatusMessage of the main window's MainViewModel. Queued on the UI
        /// thread, so calls keep their order and work while the main window is still being built.
        /// </summary>
        protected void PostStatus(string message)
        {
            var app = Application.Current;
            if (app == null) return;
            app.Dispatcher.BeginInvoke(() =>
            {
                if (app.MainWindow?.DataContext is MainViewModel main)
                    main.StatusMessage = message;
            });
        }
    }
}

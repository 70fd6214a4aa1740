using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using InstrumentAI.Services;

namespace InstrumentAI
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
                Logger.Error("Необработанное исключение", (args.ExceptionObject as Exception)!);
            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                Logger.Error("Необработанное исключение в задаче", args.Exception);
                args.SetObserved();
            };

            base.OnStartup(e);
            Logger.Info("Запуск программы");
            // Ежедневная автоматическая копия базы (не больше одной в день).
            BackupService.AutoBackupAtStartup();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Error("Необработанное исключение", e.Exception);
            MessageBox.Show($"Произошла ошибка: {e.Exception.Message}\n\nПодробности — в логе: {Logger.LogDirectory}",
                "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
            // Главное окно так и не загрузилось (например, не открылась база) — без окна программа не нужна.
            if (MainWindow?.IsLoaded != true)
                Shutdown(1);
        }
    }
}

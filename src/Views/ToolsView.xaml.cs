/*
 * Code-behind for the tools page: it creates its ToolsViewModel as the data context, disposes it
 * when the page unloads, and handles three UI actions. A row double-click opens the selected
 * tool's card as a modal dialog. The labels button passes a snapshot of the current tool list to
 * the QR-label window. The print button builds an in-memory table of the tools and sends it to the
 * chosen printer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InstrumentAI.Models;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class ToolsView : Page
    {
        /// <summary>
        /// Casts on every access, so it throws if DataContext is ever replaced with another type.
        /// </summary>
        private ToolsViewModel ViewModel => (ToolsViewModel)DataContext;

        public ToolsView()
        {
            InitializeComponent();
            DataContext = new ToolsViewModel();
            this.Unloaded += ToolsView_Unloaded;
        }

        private void ToolsView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Явная очистка ресурсов модели представления через Dispose
            (DataContext as IDisposable)?.Dispose();
        }

        /// <summary>Событие для двойного клика по строке - открыть карточку инструмента</summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Uses the view model's SelectedTool rather than the row under the pointer, and
            // ignores the click when nothing is selected.
            if (ViewModel.SelectedTool == null) return;

            // Setting Owner keeps the card above this page's window while ShowDialog blocks until
            // the card closes.
            var cardWindow = new ToolCardWindow(ViewModel.SelectedTool.Id)
            {
                Owner = Window.GetWindow(this)
            };
            cardWindow.ShowDialog();
        }

        /// <summary>Событие для кнопки "Печать этикеток"</summary>
        private void PrintLabels_Click(object sender, RoutedEventArgs e)
        {
            // The list is copied once, so the empty check and the label window work on the same
            // items.
            var tools = ViewModel.Tools.ToList();
            if (tools.Count == 0)
            {
                MessageBox.Show("Нет инструментов для печати!", "Внимание",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var window = new PrintQrLabelsWindow(tools)
            {
                Owner = Window.GetWindow(this)
            };
            window.ShowDialog();
        }

        /// <summary>Событие для печати списка инструментов</summary>
        private void PrintTools_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var printDialog = new PrintDialog();
                // ShowDialog returns bool?, so any result other than true, including a dismissed
                // dialog, cancels printing.
                if (printDialog.ShowDialog() != true) return;

                // This panel is never placed in a window; it exists only to be laid out and
                // printed.
                var document = new StackPanel { Margin = new Thickness(50) };

                // Заголовок
                document.Children.Add(new TextBlock
                {
                    Text = "Список инструментов",
                    FontSize = 20,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 0, 0, 20)
                });

                // Дата печати
                document.Children.Add(new TextBlock
                {
                    Text = $"Дата: {DateTime.Now:dd.MM.yyyy HH:mm}",
                    FontSize = 11,
                    Margin = new Thickness(0, 0, 0, 20),
                    Foreground = System.Windows.Media.Brushes.Gray
                });

                // Таблица
                var grid = new Grid();
                // Row 0 holds the header, and each tool adds one auto-height row, numbered from 1
                // by currentRow.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Заголовки
                var headerPanel = new StackPanel { Orientation = Orientation.Horizontal };
                // Header and data cells share fixed widths of 40, 130, 150, 150 and 100 (570 in
                // total), so columns line up across the separate row panels.
                headerPanel.Children.Add(new TextBlock { Text = "ID", Width = 40, FontWeight = FontWeights.Bold });
                headerPanel.Children.Add(new TextBlock { Text = "Название", Width = 130, FontWeight = FontWeights.Bold });
                headerPanel.Children.Add(new TextBlock { Text = "Модель", Width = 150, FontWeight = FontWeights.Bold });
                headerPanel.Children.Add(new TextBlock { Text = "Инв.№", Width = 150, FontWeight = FontWeights.Bold });
                headerPanel.Children.Add(new TextBlock { Text = "Статус", Width = 100, FontWeight = FontWeights.Bold });
                grid.Children.Add(headerPanel);
                Grid.SetRow(headerPanel, 0);

                int currentRow = 1;

                foreach (var tool in ViewModel.Tools)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var rowPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                    rowPanel.Children.Add(new TextBlock { Text = tool.Id.ToString(), Width = 40 });
                    rowPanel.Children.Add(new TextBlock { Text = tool.Name, Width = 130 });
                    rowPanel.Children.Add(new TextBlock { Text = tool.Model, Width = 150 });
                    rowPanel.Children.Add(new TextBlock { Text = tool.InventoryNumber, Width = 150 });
                    rowPanel.Children.Add(new TextBlock { Text = tool.Status, Width = 100 });
                    grid.Children.Add(rowPanel);
                    Grid.SetRow(rowPanel, currentRow);
                    currentRow++;
                }

                document.Children.Add(grid);

                // Разметка перед печатью
                document.Measure(new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight));
                document.Arrange(new Rect(document.DesiredSize));

                // Печать
                printDialog.PrintVisual(document, "Инструменты");
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, layout or printer is shown as a message and does
                // not propagate.
                MessageBox.Show($"Ошибка печати: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

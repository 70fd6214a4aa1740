/*
 * Code-behind for the employees page, which creates its own EmployeesViewModel and reads the
 * selected employee and the employee list from it. Double-clicking a grid row opens a modal
 * employee card for the selected employee's Id. One print handler builds a table of all employees
 * in memory and sends it to the printer. The other loads the selected employee's currently issued
 * tools from DatabaseService and shows them in a modal print preview. Both print handlers catch
 * any exception and show it in an error message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InstrumentAI.Data;
using InstrumentAI.ViewModels;
using InstrumentAI.Models;

namespace InstrumentAI.Views
{
    public partial class EmployeesView : Page
    {
        /// <summary>
        /// The cast relies on the constructor having set an EmployeesViewModel as DataContext; any
        /// other DataContext would make this throw InvalidCastException.
        /// </summary>
        private EmployeesViewModel ViewModel => (EmployeesViewModel)DataContext;

        public EmployeesView()
        {
            InitializeComponent();
            DataContext = new EmployeesViewModel();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no selection a double-click does nothing and shows no warning, unlike the
            // card-print handler.
            if (ViewModel.SelectedEmployee == null) return;
            // ShowDialog blocks this handler until the card window closes, and Owner keeps the
            // card centred over and in front of the page's window.
            var win = new EmployeeCardWindow(ViewModel.SelectedEmployee.Id)
            { Owner = Window.GetWindow(this) };
            win.ShowDialog();
        }

        private void PrintEmployees_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var pd = new PrintDialog();
                // ShowDialog returns a nullable bool, so cancelling or closing the dialog (false
                // or null) both end the handler before anything is built.
                if (pd.ShowDialog() != true) return;

                var panel = new StackPanel { Margin = new Thickness(50) };
                panel.Children.Add(new TextBlock
                {
                    Text = "Список сотрудников",
                    FontSize = 20,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 0, 0, 20)
                });
                panel.Children.Add(new TextBlock
                {
                    Text = $"Дата: {DateTime.Now:dd.MM.yyyy HH:mm}",
                    FontSize = 11,
                    Margin = new Thickness(0, 0, 0, 20),
                    Foreground = System.Windows.Media.Brushes.Gray
                });

                // Row 0 holds the header and each employee gets the next row: for 3 employees the
                // grid has 4 auto-height row definitions and data rows 1 to 3.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Заголовок
                var headerRow = new StackPanel { Orientation = Orientation.Horizontal };
                // Fixed widths (40, 200, 120, 120, 100, total 580) keep the header and data
                // columns lined up, since each row is a separate horizontal StackPanel.
                headerRow.Children.Add(new TextBlock
                { Text = "ID", Width = 40, FontWeight = FontWeights.Bold });
                headerRow.Children.Add(new TextBlock
                { Text = "ФИО", Width = 200, FontWeight = FontWeights.Bold });
                headerRow.Children.Add(new TextBlock
                { Text = "Цех", Width = 120, FontWeight = FontWeights.Bold });
                headerRow.Children.Add(new TextBlock
                { Text = "Должность", Width = 120, FontWeight = FontWeights.Bold });
                headerRow.Children.Add(new TextBlock
                { Text = "Телефон", Width = 100, FontWeight = FontWeights.Bold });
                grid.Children.Add(headerRow);
                Grid.SetRow(headerRow, 0);

                int r = 1;
                // The list comes from the view model as it is at print time, so an empty list
                // prints just the title, date and header row.
                foreach (var emp in ViewModel.Employees)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var row = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(0, 2, 0, 2)
                    };
                    row.Children.Add(new TextBlock { Text = emp.Id.ToString(), Width = 40 });
                    row.Children.Add(new TextBlock { Text = emp.FullName, Width = 200 });
                    row.Children.Add(new TextBlock { Text = emp.WorkshopName, Width = 120 });
                    row.Children.Add(new TextBlock { Text = emp.PositionName, Width = 120 });
                    row.Children.Add(new TextBlock { Text = emp.Phone, Width = 100 });
                    grid.Children.Add(row);
                    Grid.SetRow(row, r++);
                }

                panel.Children.Add(grid);
                // A panel built in memory has no size until it is measured and arranged, and
                // would print blank.
                panel.Measure(new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight));
                // Arranging at the desired size from the origin lays the panel out at its measured
                // size for the printer.
                panel.Arrange(new Rect(panel.DesiredSize));
                pd.PrintVisual(panel, "Сотрудники");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка печати: " + ex.Message,
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private void PrintEmployeeCard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The card needs an employee, so the user is warned instead of getting an empty
                // preview.
                if (ViewModel.SelectedEmployee == null)
                {
                    MessageBox.Show("Выберите сотрудника из списка!",
                        "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Issued tools are read fresh from the database on each click rather than kept on
                // the view model; a database failure lands in the catch below.
                var db = new DatabaseService();

                // Получаем выданные инструменты сотрудника
                var issues = new ObservableCollection<ToolIssue>(
                    db.GetCurrentIssuesByEmployee(ViewModel.SelectedEmployee.Id));

                // Просмотр и печать карточки
                var preview = new EmployeePrintPreview(ViewModel.SelectedEmployee, issues)
                { Owner = Window.GetWindow(this) };
                // The preview is modal and owned by the page's window, so the page waits until it
                // is closed.
                preview.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ошибка: " + ex.Message,
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

/*
 * Code-behind for a window whose buttons run the exports, imports and template downloads of one
 * ExcelService and show a one-line status. Each handler sets a progress status, calls the service
 * synchronously, then sets a completion status; if the call throws, it sets an error status, logs
 * the exception and shows its message instead.
 */
using System;
using System.Windows;
using InstrumentAI.Services;

namespace InstrumentAI.Views
{
    public partial class ImportExportWindow : Window
    {
        /// <summary>
        /// One service instance per window, so every button goes through the same ExcelService and
        /// its DatabaseService.
        /// </summary>
        private readonly ExcelService _excelService = new ExcelService();

        public ImportExportWindow()
        {
            // Has to run first: it builds the XAML elements, including StatusText used by
            // UpdateStatus.
            InitializeComponent();
        }

        private void ExportEmployees_Click(object sender, RoutedEventArgs e)
        {
            // The export and import methods catch Exception themselves, so this catch is reached
            // mainly by the template downloads; the completion status also appears after a
            // cancelled dialog or an error the service has already reported.
            try
            {
                UpdateStatus("Экспорт сотрудников...");
                _excelService.ExportEmployeesToExcel();
                UpdateStatus("Экспорт сотрудников завершен");
                // Logged as soon as the call returns, which also happens when the save dialog was
                // cancelled.
                Logger.Info("Экспорт сотрудников выполнен");
            }
            catch (Exception ex)
            {
                UpdateStatus("Ошибка при экспорте");
                Logger.Error("Ошибка экспорта сотрудников", ex);
                MessageBox.Show($"Ошибка при экспорте сотрудников: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportTools_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateStatus("Экспорт инструментов...");
                _excelService.ExportToolsToExcel();
                UpdateStatus("Экспорт инструментов завершен");
                Logger.Info("Экспорт инструментов выполнен");
            }
            catch (Exception ex)
            {
                UpdateStatus("Ошибка при экспорте");
                Logger.Error("Ошибка экспорта инструментов", ex);
                MessageBox.Show($"Ошибка при экспорте инструментов: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportIssues_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateStatus("Экспорт истории выдач...");
                _excelService.ExportIssuesToExcel();
                UpdateStatus("Экспорт выдач завершен");
                Logger.Info("Экспорт выдач выполнен");
            }
            catch (Exception ex)
            {
                UpdateStatus("Ошибка при экспорте");
                Logger.Error("Ошибка экспорта выдач", ex);
                MessageBox.Show($"Ошибка при экспорте выдач: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ImportEmployees_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateStatus("Импорт сотрудников...");
                // The import summary and per-row errors are shown by the service itself; this
                // handler only updates the status text.
                _excelService.ImportEmployeesFromExcel();
                UpdateStatus("Импорт сотрудников завершен");
                Logger.Info("Импорт сотрудников выполнен");
            }
            catch (Exception ex)
            {
                UpdateStatus("Ошибка при импорте");
                Logger.Error("Ошибка импорта сотрудников", ex);
                MessageBox.Show($"Ошибка при импорте сотрудников: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ImportTools_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateStatus("Импорт инструментов...");
                _excelService.ImportToolsFromExcel();
                UpdateStatus("Импорт инструментов завершен");
                Logger.Info("Импорт инструментов выполнен");
            }
            catch (Exception ex)
            {
                UpdateStatus("Ошибка при импорте");
                Logger.Error("Ошибка импорта инструментов", ex);
                MessageBox.Show($"Ошибка при импорте инструментов: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DownloadEmployeeTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateStatus("Создание шаблона сотрудников...");
                // The template methods have no catch of their own, so a failing save is reported
                // by the catch below.
                _excelService.DownloadEmployeeTemplate();
                UpdateStatus("Шаблон сотрудников сохранен");
            }
            catch (Exception ex)
            {
                UpdateStatus("Ошибка при создании шаблона");
                Logger.Error("Ошибка создания шаблона сотрудников", ex);
                MessageBox.Show($"Ошибка при создании шаблона: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void DownloadToolTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateStatus("Создание шаблона инструментов...");
                _excelService.DownloadToolTemplate();
                UpdateStatus("Шаблон инструментов сохранен");
            }
            catch (Exception ex)
            {
                UpdateStatus("Ошибка при создании шаблона");
                Logger.Error("Ошибка создания шаблона инструментов", ex);
                MessageBox.Show($"Ошибка при создании шаблона: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdateStatus(string message)
        {
            // StatusText is a named element from the window's XAML; its text stays until the next
            // button handler changes it.
            StatusText.Text = message;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing disposes nothing extra: the workbooks and dialogs the service opened have
            // already gone out of scope by the time any handler returns.
            this.Close();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using InstrumentAI.Data;
using InstrumentAI.Services;

namespace InstrumentAI.Views
{
    /// <summary>Сводки, которые DatabaseService считает для отчётов.</summary>
    public partial class ReportsView : Page
    {
        private readonly DatabaseService _dbService = new();

        public ReportsView()
        {
            InitializeComponent();
            LoadReports();
        }

        private void LoadReports()
        {
            try
            {
                // Дни без выдач в выборке отсутствуют — для непрерывной недели они дополняются нулями.
                var byDay = _dbService.GetIssuesByDay(7);
                IssuesByDayList.ItemsSource = Enumerable.Range(0, 7)
                    .Select(i => DateTime.Today.AddDays(i - 6).ToString("dd.MM"))
                    .Select(day => new KeyValuePair<string, int>(day, byDay.TryGetValue(day, out var n) ? n : 0))
                    .ToList();
                TopToolsList.ItemsSource = _dbService.GetTopTools(5)
                    .Select(t => new KeyValuePair<string, int>(t.ToolName, t.Count))
                    .ToList();
                EmployeesByWorkshopList.ItemsSource = _dbService.GetEmployeesByWorkshop();
                ToolsByStatusList.ItemsSource = _dbService.GetToolsByStatus();
                OverdueGrid.ItemsSource = _dbService.GetOverdueIssues();
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка построения отчётов", ex);
                MessageBox.Show($"Ошибка построения отчётов: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e) => LoadReports();
    }
}

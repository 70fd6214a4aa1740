using System;
using System.Collections.ObjectModel;
using System.Windows;
using InstrumentAI.Models;

namespace InstrumentAI.Views
{
    /// <summary>Просмотр и печать карточки сотрудника с выданными ему инструментами.</summary>
    public partial class EmployeePrintPreview : Window
    {
        public EmployeePrintPreview(Employee employee, ObservableCollection<ToolIssue> issues)
        {
            InitializeComponent();
            Employee = employee;
            Issues = issues;
            DataContext = this;
        }

        public Employee Employee { get; }
        public ObservableCollection<ToolIssue> Issues { get; }
        public string PrintDate { get; } = DateTime.Now.ToString("dd.MM.yyyy HH:mm");

        private void Print_Click(object sender, RoutedEventArgs e) => PrintHelper.Print(PrintArea, "Карточка сотрудника");

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}

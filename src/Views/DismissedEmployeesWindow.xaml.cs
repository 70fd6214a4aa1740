using System.Windows;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class DismissedEmployeesWindow : Window
    {
        private readonly DismissedEmployeesViewModel _viewModel = new();

        public DismissedEmployeesWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        private void RestoreEmployee_Click(object sender, RoutedEventArgs e) => _viewModel.RestoreEmployee();

        private void PermanentlyDelete_Click(object sender, RoutedEventArgs e) => _viewModel.PermanentlyDelete();

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}

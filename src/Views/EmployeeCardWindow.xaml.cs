using System.Windows;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class EmployeeCardWindow : Window
    {
        public EmployeeCardWindow(int employeeId)
        {
            InitializeComponent();
            var viewModel = new EmployeeCardViewModel(employeeId);
            viewModel.CloseAction = Close;
            // However the window is closed, the view model lets go of the shared scanner.
            Closed += (_, _) => viewModel.Dispose();
            DataContext = viewModel;
        }
    }
}

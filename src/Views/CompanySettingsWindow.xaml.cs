using System.Windows;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class CompanySettingsWindow : Window
    {
        public CompanySettingsWindow(CompanySettingsViewModel viewModel)
        {
            InitializeComponent();
            // Setting DialogResult closes the dialog with that result.
            viewModel.CloseAction = result => DialogResult = result;
            DataContext = viewModel;
        }
    }
}

/*
 * Hosts a tool card: it builds a view model for the given tool id, hands it a callback that closes
 * this window, and makes it the data context.
 */
using System.Windows;
using System.Windows.Controls;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class ToolCardWindow : Window
    {
        public ToolCardWindow(int toolId)
        {
            InitializeComponent();

            var viewModel = new ToolCardViewModel(toolId);
            // Передаём действие закрытия окна
            viewModel.CloseAction = () => this.Close();
            DataContext = viewModel;
        }
    }
}

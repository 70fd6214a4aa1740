/*
 * Code-behind that gives the window a new ScrappedToolsViewModel as its DataContext, passes the
 * restore and permanent-delete clicks to that view model, and closes the window on the close
 * click.
 */
using System.Windows;
using System.Windows.Controls;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class ScrappedToolsWindow : Window
    {
        public ScrappedToolsWindow()
        {
            InitializeComponent();
            DataContext = new ScrappedToolsViewModel();
        }

        private void RestoreTool_Click(object sender, RoutedEventArgs e)
        {
            // The cast expects DataContext to still hold the view model set in the constructor;
            // any other value throws InvalidCastException.
            var viewModel = (ScrappedToolsViewModel)DataContext;
            viewModel.RestoreTool();
        }

        private void PermanentlyDelete_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ScrappedToolsViewModel)DataContext;
            viewModel.PermanentlyDelete();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

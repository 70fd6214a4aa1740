/*
 * Code-behind for a window that shows the maintenance schedule of one equipment item and passes
 * add, edit, delete and complete actions to a view model built from the equipment name and id.
 * Clicking a row's Border highlights it and stores it as the current plan. Edit and delete act on
 * that stored plan, while complete takes its plan from the button's Tag. After a successful add,
 * edit or delete, the highlight and stored plan are cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class MaintenanceScheduleWindow : Window
    {
        private readonly MaintenanceScheduleViewModel _viewModel;
        /// <summary>
        /// The selected plan and the Border highlighting it are set together in SelectPlan and
        /// reset together in ClearSelection.
        /// </summary>
        private MaintenancePlanItem? _selectedPlan;
        private Border? _selectedBorder;

        public MaintenanceScheduleWindow(string equipmentName, int equipmentId)
        {
            InitializeComponent();
            _viewModel = new MaintenanceScheduleViewModel(equipmentName, equipmentId);
            DataContext = _viewModel;
        }

        private void SelectPlan(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border && border.DataContext is MaintenancePlanItem plan)
            {
                // The previous row is reset to transparent first, so only one row stays
                // highlighted.
                if (_selectedBorder != null)
                {
                    _selectedBorder.Background = System.Windows.Media.Brushes.Transparent;
                }

                border.Background = (System.Windows.Media.Brush)System.Windows.Application.Current.Resources["SelectionBrush"];
                _selectedBorder = border;
                _selectedPlan = plan;
            }
        }

        private void CompleteMaintenance_Click(object sender, RoutedEventArgs e)
        {
            // Complete ignores the row selection and leaves it unchanged.
            if (sender is Button button && button.Tag is MaintenancePlanItem plan)
            {
                _viewModel.CompleteMaintenance(plan);
            }
        }

        private void AddMaintenancePlan_Click(object sender, RoutedEventArgs e)
        {
            var addWindow = new AddMaintenanceWorkWindow { Owner = this };
            // A plan is added only if the dialog was confirmed and produced a plan; cancelling or
            // a null NewPlan leaves the schedule unchanged.
            if (addWindow.ShowDialog() == true && addWindow.NewPlan != null)
            {
                _viewModel.AddMaintenancePlan(addWindow.NewPlan);
                ClearSelection();
            }
        }

        private void EditMaintenancePlan_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedPlan == null)
            {
                MessageBox.Show("Выберите работу для редактирования (кликните по строке)!", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The edit dialog receives both the selected plan and the view model, so this window
            // only asks for a display refresh afterwards.
            var editWindow = new AddMaintenanceWorkWindow(_selectedPlan, _viewModel) { Owner = this };
            if (editWindow.ShowDialog() == true)
            {
                _viewModel.RefreshUI();
                ClearSelection();
            }
        }

        private void DeleteMaintenancePlan_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedPlan == null)
            {
                MessageBox.Show("Выберите работу для удаления (кликните по строке)!", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var result = MessageBox.Show($"Удалить работу '{_selectedPlan.Name}'?", "Подтверждение удаления", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            // The plan is deleted only on Yes, and the selection is then cleared so the removed
            // plan cannot be edited or deleted again.
            if (result == MessageBoxResult.Yes)
            {
                _viewModel.DeleteMaintenancePlan(_selectedPlan);
                ClearSelection();
            }
        }

        private void ClearSelection()
        {
            if (_selectedBorder != null)
            {
                _selectedBorder.Background = System.Windows.Media.Brushes.Transparent;
                _selectedBorder = null;
            }

            _selectedPlan = null;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}

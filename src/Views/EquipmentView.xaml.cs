/*
 * Code-behind for the equipment page, which creates its own EquipmentViewModel and opens a modal
 * maintenance schedule window for the selected equipment. The schedule opens from a button, a grid
 * double-click, or an upcoming-maintenance item whose Tag carries an equipment Id. All three
 * routes share OpenScheduleForSelected, which warns when nothing is selected and refreshes the
 * view model after the window closes.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class EquipmentView : Page
    {
        private EquipmentViewModel ViewModel => (EquipmentViewModel)DataContext;

        public EquipmentView()
        {
            InitializeComponent();
            DataContext = new EquipmentViewModel();
        }

        private void OpenMaintenanceSchedule_Click(object sender, RoutedEventArgs e)
        {
            OpenScheduleForSelected();
        }

        private void EquipmentGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenScheduleForSelected();
        }
        private void UpcomingMaintenance_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Открываем график обслуживания для оборудования с ближайшим обслуживанием
            if (sender is System.Windows.FrameworkElement fe && fe.Tag is int equipmentId)
            {
                // An Id missing from the list falls back to the first item; a Tag that is not an
                // int does nothing.
                var eq = ViewModel.Equipment.FirstOrDefault(x => x.Id == equipmentId)
                         ?? ViewModel.Equipment.FirstOrDefault();
                if (eq != null)
                {
                    ViewModel.SelectedEquipment = eq;
                    OpenScheduleForSelected();
                }
            }
        }

        private void OpenScheduleForSelected()
        {
            if (ViewModel.SelectedEquipment == null)
            {
                MessageBox.Show("Выберите оборудование!",
                    "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var win = new MaintenanceScheduleWindow(
                ViewModel.SelectedEquipment.DisplayName,
                ViewModel.SelectedEquipment.Id)
            { Owner = Window.GetWindow(this) };
            win.ShowDialog();

            // Runs only after the modal window closes, so the page reflects schedule changes made
            // in it.
            ViewModel.RefreshAfterSchedule();
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class DashboardView : Page
    {
        public DashboardView()
        {
            InitializeComponent();
            DataContext = new DashboardViewModel();
        }

        /// <summary>Перечитывает название предприятия, счётчики и последние действия.</summary>
        public void RefreshDashboard() => ((DashboardViewModel)DataContext).RefreshData();

        private void Refresh_Click(object sender, RoutedEventArgs e) => RefreshDashboard();
    }
}

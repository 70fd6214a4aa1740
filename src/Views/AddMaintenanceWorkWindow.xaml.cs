using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    /// <summary>
    /// Новая плановая работа (возвращается в NewPlan) или правка существующей (сохраняется через
    /// MaintenanceScheduleViewModel).
    /// </summary>
    public partial class AddMaintenanceWorkWindow : Window
    {
        // Интервал по умолчанию для выбранной периодичности.
        private static readonly Dictionary<string, int> DefaultIntervals = new()
        {
            ["Ежедневно"] = 1, ["Еженедельно"] = 7, ["Ежемесячно"] = 30,
            ["Ежеквартально"] = 90, ["Раз в полгода"] = 182, ["Ежегодно"] = 365
        };

        private readonly MaintenancePlanItem? _editedPlan;
        private readonly MaintenanceScheduleViewModel? _viewModel;

        public AddMaintenanceWorkWindow()
        {
            InitializeComponent();
        }

        public AddMaintenanceWorkWindow(MaintenancePlanItem plan, MaintenanceScheduleViewModel viewModel) : this()
        {
            _editedPlan = plan;
            _viewModel = viewModel;
            Title = "Изменение работы по ТО";
            TypeBox.Text = plan.Type;
            NameBox.Text = plan.Name;
            ScheduleTypeBox.Text = plan.ScheduleType;
            ScheduleValueBox.Text = plan.ScheduleValue;
            IntervalBox.Text = plan.IntervalDays.ToString();
            LastPerformedPicker.SelectedDate = plan.LastPerformed == DateTime.MinValue ? null : plan.LastPerformed;
        }

        public MaintenancePlanItem? NewPlan { get; private set; }

        private void ScheduleType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ScheduleTypeBox.SelectedItem is ComboBoxItem { Content: string type } &&
                DefaultIntervals.TryGetValue(type, out var days))
                IntervalBox.Text = days.ToString();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TypeBox.Text) || string.IsNullOrWhiteSpace(NameBox.Text) ||
                string.IsNullOrWhiteSpace(ScheduleTypeBox.Text))
            {
                MessageBox.Show("Заполните вид ТО, наименование и периодичность!", "Внимание",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!int.TryParse(IntervalBox.Text.Trim(), out var interval) || interval <= 0)
            {
                MessageBox.Show("Интервал — целое число дней больше нуля!", "Внимание",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var plan = _editedPlan ?? new MaintenancePlanItem();
            plan.Type = TypeBox.Text.Trim();
            plan.Name = NameBox.Text.Trim();
            plan.ScheduleType = ScheduleTypeBox.Text.Trim();
            plan.ScheduleValue = ScheduleValueBox.Text.Trim();
            plan.IntervalDays = interval;
            plan.LastPerformed = LastPerformedPicker.SelectedDate ?? DateTime.MinValue;

            if (_editedPlan != null)
                _viewModel?.UpdateMaintenancePlan(plan);
            else
                NewPlan = plan;
            DialogResult = true;
        }
    }
}

using System;
using System.Collections.ObjectModel;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.ViewModels
{
    /// <summary>
    /// График ТО одного оборудования: плановые работы (maintenance_schedule) и история
    /// выполненных работ (maintenance). Каждое действие перечитывает то, что изменило.
    /// </summary>
    public class MaintenanceScheduleViewModel : BaseViewModel
    {
        private readonly DatabaseService _dbService = new();
        private readonly int _equipmentId;

        public MaintenanceScheduleViewModel(string equipmentName, int equipmentId)
        {
            EquipmentName = equipmentName;
            _equipmentId = equipmentId;
            RefreshUI();
        }

        public string EquipmentName { get; }

        public ObservableCollection<MaintenancePlanItem> Plans { get; } = new();

        public ObservableCollection<Maintenance> History { get; } = new();

        /// <summary>Перечитывает планы и историю.</summary>
        public void RefreshUI()
        {
            try
            {
                Plans.Clear();
                foreach (var plan in _dbService.LoadMaintenancePlans(_equipmentId))
                    Plans.Add(plan);
                History.Clear();
                foreach (var record in _dbService.GetMaintenanceHistory(_equipmentId))
                    History.Add(record);
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка загрузки графика ТО: {ex.Message}");
            }
        }

        public void AddMaintenancePlan(MaintenancePlanItem plan)
        {
            try
            {
                plan.NextDue = plan.CalculateNextDate();
                plan.Id = _dbService.SaveMaintenanceSchedule(_equipmentId, plan);
                RefreshUI();
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка добавления работы: {ex.Message}");
            }
        }

        /// <summary>Сохраняет изменённый план (окно редактирования работы).</summary>
        public void UpdateMaintenancePlan(MaintenancePlanItem plan)
        {
            try
            {
                plan.NextDue = plan.CalculateNextDate();
                _dbService.UpdateMaintenanceSchedule(plan.Id, plan);
                RefreshUI();
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка сохранения работы: {ex.Message}");
            }
        }

        public void DeleteMaintenancePlan(MaintenancePlanItem plan)
        {
            try
            {
                _dbService.DeleteMaintenanceSchedule(plan.Id);
                RefreshUI();
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка удаления работы: {ex.Message}");
            }
        }

        /// <summary>
        /// Отмечает работу выполненной сегодня: следующая дата — по интервалу, запись в истории ТО
        /// и в журнале действий.
        /// </summary>
        public void CompleteMaintenance(MaintenancePlanItem plan)
        {
            try
            {
                plan.LastPerformed = DateTime.Today;
                plan.NextDue = plan.CalculateNextDate();
                _dbService.UpdateMaintenanceCompletion(plan.Id, plan.LastPerformed, plan.NextDue);
                _dbService.AddMaintenance(new Maintenance
                {
                    EquipmentId = _equipmentId,
                    MaintenanceType = plan.Type,
                    LastMaintenanceDate = plan.LastPerformed.ToString("yyyy-MM-dd"),
                    NextMaintenanceDate = plan.NextDue.ToString("yyyy-MM-dd"),
                    Result = "Выполнено",
                    Notes = plan.Name
                });
                _dbService.AddRecentActivity("Выполнено ТО", $"{EquipmentName}: {plan.Name}", "ТО");
                RefreshUI();
                PostStatus($"✓ Работа выполнена: {plan.Name}, следующая — {plan.NextDue:dd.MM.yyyy}");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка отметки выполнения: {ex.Message}");
            }
        }
    }
}

/*
 * Backs the list of dismissed employees: it loads them on construction and lets the user restore
 * the selected one, or delete it permanently after confirmation. Both actions follow the same
 * order: database change, activity-log entry, list reload, then clearing the selection. This keeps
 * the log in step and leaves no selection pointing at a row that has left the list.
 */
using System;
using System.Collections.ObjectModel;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.ViewModels
{
    public class DismissedEmployeesViewModel : BaseViewModel
    {
        private readonly DatabaseService _dbService = new();
        private ObservableCollection<Employee> _dismissedEmployees = new();
        private Employee? _selectedEmployee;

        public DismissedEmployeesViewModel()
        {
            LoadDismissedEmployees();
        }

        public ObservableCollection<Employee> DismissedEmployees
        {
            get => _dismissedEmployees;
            set => SetProperty(ref _dismissedEmployees, value);
        }

        public Employee? SelectedEmployee
        {
            get => _selectedEmployee;
            set => SetProperty(ref _selectedEmployee, value);
        }

        private void LoadDismissedEmployees()
        {
            try
            {
                // The same collection instance is cleared and refilled. If the service call
                // throws, the list stays empty and the error is shown without being rethrown.
                DismissedEmployees.Clear();
                var dismissed = _dbService.GetDismissedEmployees();
                foreach (var emp in dismissed)
                {
                    DismissedEmployees.Add(emp);
                }
                UpdateStatusBar(DismissedEmployees.Count, "уволенных");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка загрузки: {ex.Message}", "Ошибка");
            }
        }

        public void RestoreEmployee()
        {
            if (_selectedEmployee == null)
            {
                ShowWarning("Выберите сотрудника!", "Внимание");
                return;
            }

            try
            {
                // Id and name are copied before the database call so the log text keeps the name
                // after the list is reloaded.
                int id = _selectedEmployee.Id;
                string fullName = _selectedEmployee.FullName;
                _dbService.RestoreEmployee(id);
                _dbService.AddRecentActivity("Восстановление", $"Сотрудник: {fullName}", "Сотрудники");
                LoadDismissedEmployees();
                // The field is cleared directly, bypassing SetProperty, so the change notification
                // for the bound selection is raised by hand.
                _selectedEmployee = null;
                OnPropertyChanged(nameof(SelectedEmployee));
                ShowInfo("Сотрудник восстановлен!", "Успех");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка: {ex.Message}", "Ошибка");
            }
        }

        public void PermanentlyDelete()
        {
            if (_selectedEmployee == null)
            {
                ShowWarning("Выберите сотрудника!", "Внимание");
                return;
            }

            int id = _selectedEmployee.Id;
            string fullName = _selectedEmployee.FullName;

            // Confirmation comes before any database work, and declining returns with nothing
            // changed.
            bool confirmed = Confirm(
                $"Вы уверены, что хотите НАВСЕГДА удалить сотрудника:\n{fullName}?\n\nВся история выдач будет потеряна!",
                "Подтверждение удаления");

            if (!confirmed) return;

            try
            {
                _dbService.PermanentlyDeleteEmployee(id);
                _dbService.AddRecentActivity("Полное удаление", $"Сотрудник: {fullName}", "Сотрудники");
                LoadDismissedEmployees();
                _selectedEmployee = null;
                OnPropertyChanged(nameof(SelectedEmployee));
                ShowInfo("Сотрудник удалён навсегда!", "Успех");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка: {ex.Message}", "Ошибка");
            }
        }
    }
}

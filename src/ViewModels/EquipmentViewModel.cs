/*
 * Backs an equipment register screen with two lists: a full in-memory cache of equipment read
 * through the database service, and a filtered view that the UI binds to. The filtered view is
 * rebuilt from the cache whenever the search text or status filter changes. Selecting a row copies
 * it into a separate edit buffer, so edits in the form don't change the listed object until saved.
 * Add, update and delete check the buffer, write through the database service, log a recent
 * activity, then reload everything and clear the form. A second list holds upcoming maintenance
 * items, which format their due date and pick a colour from the days left.
 */
using InstrumentAI.Data;
using InstrumentAI.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;

namespace InstrumentAI.ViewModels
{
    public class EquipmentViewModel : BaseViewModel
    {
        /// <summary>
        /// One service instance per view model; every read and write in this class goes through it.
        /// </summary>
        private readonly DatabaseService _dbService = new();

        /// <summary>
        /// The list the UI binds to. ApplyFilters refills it from _allEquipment, so fresh data must
        /// reach _allEquipment first or it will not show.
        /// </summary>
        private ObservableCollection<Equipment> _equipment = new();
        private ObservableCollection<Equipment> _allEquipment = new();
        private ObservableCollection<Employee> _employees = new();
        private ObservableCollection<string> _statuses = new();
        private ObservableCollection<string> _filterStatuses = new();
        private ObservableCollection<UpcomingMaintenanceItem> _upcomingMaintenance = new();
        
        private Equipment? _selectedEquipment;
        private bool _isLoading;

        private string _searchText = string.Empty;
        /// <summary>
        /// "Все" means no status filter. ApplyFilters, ClearFilters and FilterStatuses all compare
        /// against this exact string.
        /// </summary>
        private string _selectedStatus = "Все";

        /// <summary>
        /// Edit buffer bound to the form fields. It is a separate object from any row in the lists.
        /// </summary>
        private Equipment _currentEquipment = new();

        public EquipmentViewModel()
        {
            AddEquipmentCommand = new RelayCommand(AddEquipment);
            // Update and Delete share CanUpdateOrDelete, so they are enabled only while a row is
            // selected.
            UpdateEquipmentCommand = new RelayCommand(UpdateEquipment, CanUpdateOrDelete);
            DeleteEquipmentCommand = new RelayCommand(DeleteEquipment, CanUpdateOrDelete);
            ClearFieldsCommand = new RelayCommand(ClearFields);
            ClearSearchCommand = new RelayCommand(ClearSearch);
            ClearFiltersCommand = new RelayCommand(ClearFilters);
            
            // SelectedStatus already holds "Все" here, so the ApplyFilters call inside LoadData
            // starts unfiltered.
            LoadStatuses();
            LoadFilterStatuses();
            LoadEmployees();
            LoadData();
        }

        #region Properties

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public ObservableCollection<Equipment> Equipment
        {
            get => _equipment;
            set => SetProperty(ref _equipment, value);
        }

        public ObservableCollection<Employee> Employees
        {
            get => _employees;
            set => SetProperty(ref _employees, value);
        }

        public ObservableCollection<string> Statuses
        {
            get => _statuses;
            set => SetProperty(ref _statuses, value);
        }

        public ObservableCollection<string> FilterStatuses
        {
            get => _filterStatuses;
            set => SetProperty(ref _filterStatuses, value);
        }

        public ObservableCollection<UpcomingMaintenanceItem> UpcomingMaintenance
        {
            get => _upcomingMaintenance;
            set => SetProperty(ref _upcomingMaintenance, value);
        }

        public Equipment? SelectedEquipment
        {
            get => _selectedEquipment;
            set
            {
                // The copy runs only when the selection actually changes to a non-null row.
                // Setting it to null leaves the buffer as it was. Because the form edits a copy,
                // the row in the grid stays unchanged until a save and reload.
                if (SetProperty(ref _selectedEquipment, value) && value != null)
                {
                    CurrentEquipment = new Equipment
                    {
                        Id = value.Id,
                        Name = value.Name,
                        Model = value.Model,
                        InventoryNumber = value.InventoryNumber,
                        Location = value.Location,
                        ResponsibleEmployeeId = value.ResponsibleEmployeeId,
                        CommissioningDate = value.CommissioningDate,
                        Status = value.Status
                    };
                }
            }
        }

        public Equipment CurrentEquipment
        {
            get => _currentEquipment;
            set => SetProperty(ref _currentEquipment, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Each change reruns the filter over the cached list only; the database is not
                // queried again.
                if (SetProperty(ref _searchText, value))
                {
                    ApplyFilters();
                }
            }
        }

        public string SelectedStatus
        {
            get => _selectedStatus;
            set
            {
                if (SetProperty(ref _selectedStatus, value))
                {
                    ApplyFilters();
                }
            }
        }

        #endregion

        #region Commands

        public ICommand AddEquipmentCommand { get; }
        public ICommand UpdateEquipmentCommand { get; }
        public ICommand DeleteEquipmentCommand { get; }
        public ICommand ClearFieldsCommand { get; }
        public ICommand ClearSearchCommand { get; }
        public ICommand ClearFiltersCommand { get; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Refills the cache from the database, reapplies the current filters and reloads the
        /// upcoming-maintenance list. A failure is shown in the status bar and in a dialog, and
        /// IsLoading is reset in finally either way.
        /// </summary>
        private void LoadData()
        {
            try
            {
                IsLoading = true;
                
                _allEquipment.Clear();
                var allEquipment = _dbService.GetAllEquipment();
                foreach (var eq in allEquipment)
                {
                    _allEquipment.Add(eq);
                }
                
                ApplyFilters();
                LoadUpcomingMaintenance();

                // This replaces the message ApplyFilters just set. The count is the filtered
                // count, not the total.
                UpdateStatusBar(Equipment.Count, "оборудования", $"Загружено {Equipment.Count} единиц оборудования");
            }
            catch (Exception ex)
            {
                UpdateStatusBar(0, "оборудования", $"Ошибка загрузки: {ex.Message}");
                ShowError($"Ошибка загрузки данных: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void LoadUpcomingMaintenance()
        {
            try
            {
                UpcomingMaintenance.Clear();
                // 14 is passed unchanged as the argument to GetAllUpcomingMaintenance.
                var upcomingList = _dbService.GetAllUpcomingMaintenance(14);
                foreach (var item in upcomingList)
                {
                    UpcomingMaintenance.Add(new UpcomingMaintenanceItem
                    {
                        EquipmentId = item.EquipmentId,
                        EquipmentName = item.EquipmentName,
                        MaintenanceType = item.MaintenanceType,
                        NextDueDate = item.NextDueDate
                    });
                }
            }
            catch (Exception ex)
            {
                // Errors here are only written to debug output, so the list can stay empty without
                // any notice while LoadData carries on.
                System.Diagnostics.Debug.WriteLine($"Ошибка загрузки ближайших ТО: {ex.Message}");
            }
        }

        private void LoadEmployees()
        {
            try
            {
                Employees.Clear();
                var employees = _dbService.GetAllEmployees();
                // Only employees whose Status equals "active" exactly, with case respected, are
                // offered for selection.
                foreach (var emp in employees.Where(e => e.Status == "active"))
                {
                    Employees.Add(emp);
                }
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка загрузки сотрудников: {ex.Message}", "Ошибка");
            }
        }

        /// <summary>
        /// Values for the edit form. "Все" is left out because it is a filter choice, not a status
        /// an item can have.
        /// </summary>
        private void LoadStatuses()
        {
            Statuses.Clear();
            Statuses.Add("В работе");
            Statuses.Add("В ремонте");
            Statuses.Add("Списано");
        }

        private void LoadFilterStatuses()
        {
            FilterStatuses.Clear();
            FilterStatuses.Add("Все");
            FilterStatuses.Add("В работе");
            FilterStatuses.Add("В ремонте");
            FilterStatuses.Add("Списано");
        }

        /// <summary>
        /// Combines the status filter and the text search over the cache, then refills the bound
        /// list and sets a status message that fits the active filters.
        /// </summary>
        private void ApplyFilters()
        {
            var query = _allEquipment.AsEnumerable();

            // For example, SelectedStatus "В ремонте" keeps only rows whose Status is exactly "В
            // ремонте".
            if (!string.IsNullOrEmpty(SelectedStatus) && SelectedStatus != "Все")
            {
                query = query.Where(e => e.Status == SelectedStatus);
            }

            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                // Lowercased and trimmed. For example, " AB-1 " becomes "ab-1", which matches
                // inventory number "XAB-12" as a substring.
                string searchLower = _searchText.ToLower().Trim();
                // A row matches if any one of inventory number, name or model contains the text.
                // Null or empty fields are skipped instead of throwing.
                query = query.Where(e => 
                    (!string.IsNullOrEmpty(e.InventoryNumber) && e.InventoryNumber.ToLower().Contains(searchLower)) ||
                    (!string.IsNullOrEmpty(e.Name) && e.Name.ToLower().Contains(searchLower)) ||
                    (!string.IsNullOrEmpty(e.Model) && e.Model.ToLower().Contains(searchLower))
                );
            }

            // The same collection instance is cleared and refilled instead of replaced, so the
            // existing binding keeps working.
            Equipment.Clear();
            foreach (var eq in query)
            {
                Equipment.Add(eq);
            }

            string statusMessage;
            // Four message forms: search plus status, search only, status only, or nothing active.
            // Each shows the filtered count.
            if (SelectedStatus != "Все" && !string.IsNullOrWhiteSpace(_searchText))
            {
                statusMessage = $"Найдено {Equipment.Count} ед. по запросу '{_searchText}' со статусом '{SelectedStatus}'";
            }
            else if (!string.IsNullOrWhiteSpace(_searchText))
            {
                statusMessage = $"Найдено {Equipment.Count} ед. по запросу '{_searchText}'";
            }
            else if (SelectedStatus != "Все")
            {
                statusMessage = $"Показано {Equipment.Count} ед. со статусом '{SelectedStatus}'";
            }
            else
            {
                statusMessage = $"Показано {Equipment.Count} единиц оборудования";
            }

            UpdateStatusBar(Equipment.Count, "оборудования", statusMessage);
        }

        private void ClearSearch()
        {
            // Assigning through the property runs ApplyFilters. ClearFilters can therefore run it
            // twice, once for each property that changes.
            SearchText = string.Empty;
        }

        private void ClearFilters()
        {
            SelectedStatus = "Все";
            SearchText = string.Empty;
        }

        private void AddEquipment()
        {
            // Checks run in order: required fields, then inventory-number uniqueness, then status.
            // The first failure warns and stops before anything is written.
            if (string.IsNullOrWhiteSpace(CurrentEquipment.Name) ||
                string.IsNullOrWhiteSpace(CurrentEquipment.Model) ||
                string.IsNullOrWhiteSpace(CurrentEquipment.InventoryNumber))
            {
                ShowWarning("Заполните название, модель и инвентарный номер!", "Внимание");
                return;
            }

            // Checked on the trimmed number, the same value that is saved. No Id is passed because
            // the record does not exist yet.
            if (!_dbService.IsEquipmentInventoryNumberUnique(CurrentEquipment.InventoryNumber.Trim()))
            {
                ShowWarning("Оборудование с таким инвентарным номером уже существует!", "Внимание");
                return;
            }

            // A new item may not start with the written-off status.
            if (CurrentEquipment.Status == "Списано")
            {
                ShowWarning("Новое оборудование не может иметь статус 'Списано'!", "Внимание");
                return;
            }

            try
            {
                IsLoading = true;

                // A fresh object is saved instead of the buffer. Name, model and inventory number
                // are trimmed; location is copied as is.
                var newEquipment = new Equipment
                {
                    Name = CurrentEquipment.Name.Trim(),
                    Model = CurrentEquipment.Model.Trim(),
                    InventoryNumber = CurrentEquipment.InventoryNumber.Trim(),
                    Location = CurrentEquipment.Location,
                    ResponsibleEmployeeId = CurrentEquipment.ResponsibleEmployeeId,
                    CommissioningDate = CurrentEquipment.CommissioningDate,
                    Status = CurrentEquipment.Status
                };

                // Taken before saving, because LoadData and ClearFields then replace the buffer
                // and the lists.
                string equipmentName = newEquipment.DisplayName;
                _dbService.AddEquipment(newEquipment);
                _dbService.AddRecentActivity("Добавление", $"Оборудование: {equipmentName}", "Оборудование");

                // The reload comes before clearing the form. The status-bar line below replaces
                // the message LoadData set.
                LoadData();
                ClearFields();

                UpdateStatusBar(Equipment.Count, "оборудования", $"✓ Добавлено оборудование: {equipmentName}");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при добавлении: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void UpdateEquipment()
        {
            // Returns silently if nothing is selected, even though the command's can-execute check
            // already covers this case.
            if (_selectedEquipment == null) return;

            if (string.IsNullOrWhiteSpace(CurrentEquipment.Name) ||
                string.IsNullOrWhiteSpace(CurrentEquipment.Model) ||
                string.IsNullOrWhiteSpace(CurrentEquipment.InventoryNumber))
            {
                ShowWarning("Заполните название, модель и инвентарный номер!", "Внимание");
                return;
            }

            // The record's own Id is passed so that it is not counted as a duplicate of itself.
            if (!_dbService.IsEquipmentInventoryNumberUnique(CurrentEquipment.InventoryNumber.Trim(), CurrentEquipment.Id))
            {
                ShowWarning("Оборудование с таким инвентарным номером уже существует!", "Внимание");
                return;
            }

            try
            {
                IsLoading = true;

                // The Id is taken from the selected row. The buffer object itself is saved, with
                // only the inventory number trimmed here.
                CurrentEquipment.Id = _selectedEquipment.Id;
                CurrentEquipment.InventoryNumber = CurrentEquipment.InventoryNumber.Trim();
                string equipmentName = CurrentEquipment.DisplayName;
                _dbService.UpdateEquipment(CurrentEquipment);
                _dbService.AddRecentActivity("Обновление", $"Оборудование: {equipmentName}", "Оборудование");

                LoadData();
                ClearFields();

                UpdateStatusBar(Equipment.Count, "оборудования", $"✓ Обновлено оборудование: {equipmentName}");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при обновлении: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void DeleteEquipment()
        {
            if (_selectedEquipment == null) return;

            // Id and name are taken before the confirmation dialog, because the reload and form
            // clearing that follow drop the selection.
            int equipmentId = _selectedEquipment.Id;
            string equipmentName = _selectedEquipment.DisplayName;
            
            // The prompt tells the user that maintenance plans and history go with the item.
            // Declining returns before anything is written.
            if (!Confirm(
                $"Вы уверены, что хотите удалить оборудование:\n{equipmentName}?\n\n" +
                $"Планы и история ТО будут удалены вместе с ним.",
                "Подтверждение удаления"))
            {
                return;
            }

            try
            {
                IsLoading = true;

                _dbService.DeleteEquipment(equipmentId);
                _dbService.AddRecentActivity("Удаление", $"Оборудование: {equipmentName}", "Оборудование");

                LoadData();
                ClearFields();

                UpdateStatusBar(Equipment.Count, "оборудования", $"✓ Удалено оборудование: {equipmentName}");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при удалении: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private bool CanUpdateOrDelete()
        {
            return _selectedEquipment != null;
        }

        /// <summary>
        /// CurrentEquipment is replaced first so the form goes blank. The selection field is then
        /// nulled directly and change notification is raised by hand, so the UI deselects the row.
        /// </summary>
        private void ClearFields()
        {
            CurrentEquipment = new Equipment();
            _selectedEquipment = null;
            OnPropertyChanged(nameof(SelectedEquipment));
        }

        /// <summary>
        /// Public entry point that reloads only the upcoming-maintenance list; the equipment lists
        /// are left untouched.
        /// </summary>
        public void RefreshAfterSchedule()
        {
            try
            {
                LoadUpcomingMaintenance();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Ошибка обновления ТО: {ex.Message}");
            }
        }

        #endregion
    }

    /// <summary>
    /// Display row for the upcoming-maintenance list. The due date is kept as a string and parsed
    /// each time a derived property is read.
    /// </summary>
    public class UpcomingMaintenanceItem : BaseViewModel
    {
        public int EquipmentId { get; set; }
        public string EquipmentName { get; set; } = string.Empty;
        public string MaintenanceType { get; set; } = string.Empty;
        public string NextDueDate { get; set; } = string.Empty;

        public string FormattedNextDueDate
        {
            get
            {
                // Parsed with the current culture's rules. A value that won't parse is shown
                // unchanged instead of failing.
                if (DateTime.TryParse(NextDueDate, out DateTime date))
                {
                    return date.ToString("dd.MM.yyyy");
                }
                return NextDueDate;
            }
        }

        /// <summary>
        /// Colour by whole days from today to the due date. For example, yesterday gives −1 and
        /// Red, two days ahead gives Orange, four days ahead gives Green, and an unparsable date
        /// gives Gray. A time later today gives 0 days and Orange.
        /// </summary>
        public SolidColorBrush DueColor
        {
            get
            {
                if (DateTime.TryParse(NextDueDate, out DateTime date))
                {
                    var daysLeft = (date - DateTime.Today).Days;
                    if (daysLeft < 0) return Brushes.Red;
                    if (daysLeft <= 3) return Brushes.Orange;
                    return Brushes.Green;
                }
                return Brushes.Gray;
            }
        }
    }
}

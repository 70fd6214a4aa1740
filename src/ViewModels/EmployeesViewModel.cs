/*
 * Backs an employee-management screen, holding a master list of active employees loaded through
 * DatabaseService, a visible list narrowed by a name-prefix search, and the workshop and position
 * reference lists. The commands built in the constructor add, update and dismiss employees and
 * add, rename and delete workshops and positions. Each operation runs its database calls on a
 * worker thread through Task.Run, then reloads the affected lists and writes a status-bar message.
 * Selecting an employee copies it into CurrentEmployee, which the edit fields work on. Workshop
 * and position edits go through the NewWorkshop and NewPosition text, which is filled from the
 * item selected for editing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.ViewModels
{
    public class EmployeesViewModel : BaseViewModel
    {
        /// <summary>
        /// Each view model instance creates its own DatabaseService, and every call on it in this
        /// class is made from inside a Task.Run lambda, so it runs off the UI thread.
        /// </summary>
        private readonly DatabaseService _dbService = new();
        private bool _isLoading;
        /// <summary>
        /// Employees is what the view shows; FilterEmployees rebuilds it from _allEmployees, so
        /// both collections hold the same Employee instances.
        /// </summary>
        private ObservableCollection<Employee> _employees = new();
        /// <summary>
        /// Master list of employees that passed the active-status filter in LoadData; searching
        /// never changes it, only a reload does.
        /// </summary>
        private ObservableCollection<Employee> _allEmployees = new();
        private ObservableCollection<Workshop> _workshops = new();
        private ObservableCollection<Position> _positions = new();
        /// <summary>
        /// ClearFields writes this field directly instead of going through the SelectedEmployee
        /// setter, then raises the change notification itself.
        /// </summary>
        private Employee? _selectedEmployee;
        private string _searchText = string.Empty;

        // Для справочников
        private string _newWorkshop = string.Empty;
        private string _newPosition = string.Empty;
        /// <summary>
        /// These selections drive the workshop and position update and delete commands; they are
        /// cleared after each successful dictionary operation.
        /// </summary>
        private Workshop? _selectedWorkshopForEdit;
        private Position? _selectedPositionForEdit;

        // Текущий сотрудник для редактирования
        private Employee _currentEmployee = new Employee();

        /// <summary>
        /// The employee update and delete commands depend on CanUpdateOrDelete, which needs a
        /// selected employee; workshop and position update also need a changed, non-blank name.
        /// </summary>
        public EmployeesViewModel()
        {
            AddEmployeeCommand = new RelayCommand(AddEmployee);
            UpdateEmployeeCommand = new RelayCommand(UpdateEmployee, CanUpdateOrDelete);
            DeleteEmployeeCommand = new RelayCommand(DeleteEmployee, CanUpdateOrDelete);
            ClearFieldsCommand = new RelayCommand(ClearFields);
            ResetSearchCommand = new RelayCommand(ResetSearch);
            SearchCommand = new RelayCommand(ApplySearch);

            AddWorkshopCommand = new RelayCommand(AddWorkshop);
            UpdateWorkshopCommand = new RelayCommand(UpdateWorkshop, CanUpdateWorkshop);
            DeleteWorkshopCommand = new RelayCommand(DeleteWorkshop, CanDeleteWorkshop);

            AddPositionCommand = new RelayCommand(AddPosition);
            UpdatePositionCommand = new RelayCommand(UpdatePosition, CanUpdatePosition);
            DeletePositionCommand = new RelayCommand(DeletePosition, CanDeletePosition);

            // Both loads start without being awaited, so the constructor returns before any data
            // arrive and the two loads overlap; each catches its own exceptions and reports them
            // with ShowError.
            _ = LoadData();
            _ = LoadDictionaries();
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public ObservableCollection<Employee> Employees
        {
            get => _employees;
            set => SetProperty(ref _employees, value);
        }

        public ObservableCollection<Workshop> Workshops
        {
            get => _workshops;
            set => SetProperty(ref _workshops, value);
        }

        public ObservableCollection<Position> Positions
        {
            get => _positions;
            set => SetProperty(ref _positions, value);
        }

        public Employee? SelectedEmployee
        {
            get => _selectedEmployee;
            set
            {
                // Copying only happens when SetProperty returns true and the new value is not
                // null, so clearing the selection leaves the form contents as they were. Because
                // CurrentEmployee is a new object, typing in the form does not alter the Employee
                // shown in the list until it is saved and reloaded.
                if (SetProperty(ref _selectedEmployee, value) && value != null)
                {
                    // Заполняем поля редактирования выбранным сотрудником
                    CurrentEmployee = new Employee
                    {
                        Id = value.Id,
                        FullName = value.FullName,
                        WorkshopId = value.WorkshopId,
                        PositionId = value.PositionId,
                        WorkshopName = value.WorkshopName,
                        PositionName = value.PositionName,
                        Phone = value.Phone,
                        HireDate = value.HireDate
                    };
                }
            }
        }

        public Employee CurrentEmployee
        {
            get => _currentEmployee;
            set => SetProperty(ref _currentEmployee, value);
        }

        public string SearchText
        {
            get => _searchText;
            // Every accepted change re-runs the filter, so typing narrows the list immediately;
            // SearchCommand calls the same filter again without a text change.
            set { if (SetProperty(ref _searchText, value)) FilterEmployees(); }
        }

        public string NewWorkshop
        {
            get => _newWorkshop;
            set => SetProperty(ref _newWorkshop, value);
        }

        public string NewPosition
        {
            get => _newPosition;
            set => SetProperty(ref _newPosition, value);
        }

        public Workshop? SelectedWorkshopForEdit
        {
            get => _selectedWorkshopForEdit;
            set
            {
                // Filling NewWorkshop with the current name makes CanUpdateWorkshop return false
                // until the user edits the text, since the two names are equal.
                if (SetProperty(ref _selectedWorkshopForEdit, value) && value != null)
                {
                    NewWorkshop = value.Name;
                }
            }
        }

        public Position? SelectedPositionForEdit
        {
            get => _selectedPositionForEdit;
            set
            {
                // Same pattern as the workshop selection: the chosen position's name goes into
                // NewPosition, and a null selection leaves the text unchanged.
                if (SetProperty(ref _selectedPositionForEdit, value) && value != null)
                {
                    NewPosition = value.Name;
                }
            }
        }

        public ICommand AddEmployeeCommand { get; }
        public ICommand UpdateEmployeeCommand { get; }
        public ICommand DeleteEmployeeCommand { get; }
        public ICommand ClearFieldsCommand { get; }
        public ICommand ResetSearchCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand AddWorkshopCommand { get; }
        public ICommand UpdateWorkshopCommand { get; }
        public ICommand DeleteWorkshopCommand { get; }
        public ICommand AddPositionCommand { get; }
        public ICommand UpdatePositionCommand { get; }
        public ICommand DeletePositionCommand { get; }

        /// <summary>
        /// Fetches all employees on a worker thread, then refills both lists after the await. Only
        /// employees whose Status is "active" or whose EmployeeStatus is "Работает" are kept, so
        /// any other record never appears in either list. The lists are cleared before refilling,
        /// so an exception during the refill leaves them partly filled.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                IsLoading = true;
                PostStatus("Загрузка сотрудников...");
                var all = await Task.Run(() => _dbService.GetAllEmployees());
                _allEmployees.Clear();
                Employees.Clear();
                // Example: a record with Status "active" is kept whatever its EmployeeStatus; a
                // record matching neither value is dropped.
                foreach (var emp in all.Where(e => e.Status == "active" || e.EmployeeStatus == "Работает"))
                {
                    _allEmployees.Add(emp);
                    Employees.Add(emp);
                }
                // An active search is applied again to the reloaded list.
                if (!string.IsNullOrWhiteSpace(_searchText)) FilterEmployees();
                // The count and message describe the filtered Employees list.
                UpdateStatusBar(Employees.Count, "сотрудников", $"Загружено {Employees.Count} сотрудников");
            }
            catch (Exception ex)
            {
                // On failure the status bar shows a count of zero even if the lists kept older
                // entries.
                UpdateStatusBar(0, "сотрудников", "Ошибка загрузки: " + ex.Message);
                ShowError("Ошибка загрузки данных: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Both reference queries run one after the other inside a single Task.Run and come back
        /// together as a tuple. Unlike LoadData, this neither toggles IsLoading nor writes a status
        /// message; failures only produce an error dialog.
        /// </summary>
        private async Task LoadDictionaries()
        {
            try
            {
                var (workshops, positions) = await Task.Run(() =>
                {
                    return (_dbService.GetAllWorkshops(), _dbService.GetAllPositions());
                });

                // Workshops is cleared only after both queries succeed, so a failing query leaves
                // both reference lists as they were.
                Workshops.Clear();
                foreach (var workshop in workshops)
                {
                    Workshops.Add(workshop);
                }

                Positions.Clear();
                foreach (var position in positions)
                {
                    Positions.Add(position);
                }
            }
            catch (Exception ex)
            {
                ShowError("Ошибка загрузки справочников: " + ex.Message);
            }
        }

        private void ApplySearch()
        {
            FilterEmployees();
        }

        /// <summary>
        /// Matching is a case-insensitive prefix test on FullName against the trimmed, lower-cased
        /// query. Example: the query " ив" becomes "ив", which matches "Иванов Иван" but not
        /// "Петров Иван". A blank query restores the whole master list.
        /// </summary>
        private void FilterEmployees()
        {
            Employees.Clear();
            if (string.IsNullOrWhiteSpace(_searchText))
            {
                foreach (var emp in _allEmployees) Employees.Add(emp);
                UpdateStatusBar(Employees.Count, "сотрудников", $"Показано {Employees.Count} сотрудников");
                return;
            }

            var searchLower = _searchText.ToLower().Trim();

            foreach (var emp in _allEmployees.Where(e =>
                       !string.IsNullOrEmpty(e.FullName) && e.FullName.ToLower().StartsWith(searchLower)))
            {
                Employees.Add(emp);
            }
            // The message quotes the untrimmed _searchText, so surrounding spaces the user typed
            // appear inside the quotes.
            UpdateStatusBar(Employees.Count, "сотрудников", $"Найдено {Employees.Count} сотрудников по запросу '{_searchText}'");
        }

        private void ResetSearch()
        {
            // Going through the property setter, not the field, is what makes the filter rerun and
            // restore the full list.
            SearchText = string.Empty;
        }

        private async void AddEmployee()
        {
            // An empty form fails this check, because a WorkshopId or PositionId of 0 counts as
            // not chosen.
            if (string.IsNullOrWhiteSpace(CurrentEmployee.FullName) || CurrentEmployee.WorkshopId == 0 || CurrentEmployee.PositionId == 0)
            {
                ShowWarning("Поля с * должны быть заполнены!", "Внимание");
                return;
            }

            try
            {
                IsLoading = true;

                // A separate object is sent to the worker so edits to CurrentEmployee during the
                // await cannot change what is saved; it carries the trimmed name and no Id or
                // display names.
                var employeeToAdd = new Employee
                {
                    FullName = CurrentEmployee.FullName.Trim(),
                    WorkshopId = CurrentEmployee.WorkshopId,
                    PositionId = CurrentEmployee.PositionId,
                    Phone = CurrentEmployee.Phone,
                    HireDate = CurrentEmployee.HireDate
                };

                await Task.Run(() =>
                {
                    _dbService.AddEmployee(employeeToAdd);
                    _dbService.AddRecentActivity("Добавление", "Сотрудник: " + employeeToAdd.FullName, "Сотрудники");
                });

                // The reload finishes before this method's own status message, which then replaces
                // the one LoadData writes.
                await LoadData();
                // Clearing after the reload empties the form and drops the selection, so the
                // employee commands turn off until another row is picked.
                ClearFields();
                UpdateStatusBar(Employees.Count, "сотрудников", $"✓ Добавлен сотрудник: {employeeToAdd.FullName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при добавлении: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async void UpdateEmployee()
        {
            // Returns without any message when nothing is selected; the command's
            // CanUpdateOrDelete check normally keeps this from being reached.
            if (_selectedEmployee == null) return;

            if (string.IsNullOrWhiteSpace(CurrentEmployee.FullName) || CurrentEmployee.WorkshopId == 0 || CurrentEmployee.PositionId == 0)
            {
                ShowWarning("Поля с * должны быть заполнены!", "Внимание");
                return;
            }

            try
            {
                IsLoading = true;

                // The Id comes from the selected list entry rather than CurrentEmployee; after a
                // selection the two are equal because the setter copies Id.
                var employeeToUpdate = new Employee
                {
                    Id = _selectedEmployee.Id,
                    FullName = CurrentEmployee.FullName.Trim(),
                    WorkshopId = CurrentEmployee.WorkshopId,
                    PositionId = CurrentEmployee.PositionId,
                    Phone = CurrentEmployee.Phone,
                    HireDate = CurrentEmployee.HireDate
                };

                // The trimmed name is kept in a local so the worker lambda and the final status
                // message use the same value.
                var displayName = employeeToUpdate.FullName;

                await Task.Run(() =>
                {
                    _dbService.UpdateEmployee(employeeToUpdate);
                    _dbService.AddRecentActivity("Обновление", "Сотрудник: " + displayName, "Сотрудники");
                });

                await LoadData();
                ClearFields();
                UpdateStatusBar(Employees.Count, "сотрудников", $"✓ Обновлены данные сотрудника: {displayName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при обновлении: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Увольняет сотрудника (перемещает в архив уволенных).
        /// </summary>
        private async void DeleteEmployee()
        {
            // Steps run in a fixed order: the issued-instrument check, then the user's
            // confirmation, then the dismissal. A selected employee who still holds instruments is
            // never asked about and nothing is changed.
            if (_selectedEmployee == null) return;

            try
            {
                // Проверяем, нет ли выданных инструментов
                var issuedInstruments = await Task.Run(() =>
                    _dbService.GetCurrentIssuesByEmployee(_selectedEmployee.Id));

                if (issuedInstruments.Any())
                {
                    // Each issued item becomes a line like "  • " followed by its DisplayName, and
                    // the lines are joined with newlines into the warning text.
                    var list = string.Join("\n", issuedInstruments.Select(i => "  • " + i.DisplayName));
                    ShowWarning(
                        "Невозможно уволить сотрудника, у которого есть выданные инструменты:\n\n" + list +
                        "\n\nСначала верните все инструменты.",
                        "Ошибка увольнения");
                    return;
                }

                var employeeName = _selectedEmployee.FullName;
                if (!Confirm("Вы уверены, что хотите уволить сотрудника:\n" + employeeName + "?\n\nОн будет перемещён в архив уволенных.",
                    "Подтверждение увольнения"))
                {
                    return;
                }

                // IsLoading is set only after the checks and the confirmation, so a warning or a
                // cancelled confirmation never shows the loading state.
                IsLoading = true;
                // The Id and name are copied into locals before the worker lambda, so the
                // dismissal and the activity record use fixed values.
                var employeeId = _selectedEmployee.Id;

                await Task.Run(() =>
                {
                    _dbService.DismissEmployee(employeeId);
                    _dbService.AddRecentActivity("Увольнение", "Сотрудник: " + employeeName, "Сотрудники");
                });

                // The reload rebuilds the lists through the status filter in LoadData, then
                // ClearFields empties the form.
                await LoadData();
                ClearFields();
                UpdateStatusBar(Employees.Count, "сотрудников", $"✓ Сотрудник уволен: {employeeName}");
                ShowInfo("Сотрудник уволен и перемещён в архив!", "Успех");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при увольнении: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private bool CanUpdateOrDelete()
        {
            return _selectedEmployee != null;
        }

        /// <summary>
        /// Setting the field directly and then raising the notification lets the view drop its
        /// selection without running the setter's copy logic; CanUpdateOrDelete then returns false.
        /// </summary>
        private void ClearFields()
        {
            CurrentEmployee = new Employee();
            _selectedEmployee = null;
            OnPropertyChanged(nameof(SelectedEmployee));
        }

        #region Операции со справочниками

        /// <summary>
        /// Добавляет новый цех.
        /// </summary>
        private async void AddWorkshop()
        {
            // A blank or whitespace-only name returns silently, with no warning.
            if (string.IsNullOrWhiteSpace(NewWorkshop)) return;

            try
            {
                IsLoading = true;
                // The trimmed name is captured before the await and reused for the status message
                // after the form has been cleared.
                var workshopName = NewWorkshop.Trim();

                await Task.Run(() => _dbService.AddWorkshop(workshopName));

                // Only the reference lists are reloaded, because a new workshop has no employees
                // yet.
                await LoadDictionaries();
                NewWorkshop = string.Empty;
                SelectedWorkshopForEdit = null;
                UpdateStatusBar(Workshops.Count, "цехов", $"✓ Добавлен цех: {workshopName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при добавлении цеха: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Обновляет существующий цех.
        /// </summary>
        private async void UpdateWorkshop()
        {
            // Silently returns when nothing is selected or the text is blank, repeating part of
            // CanUpdateWorkshop.
            if (_selectedWorkshopForEdit == null || string.IsNullOrWhiteSpace(NewWorkshop)) return;

            try
            {
                IsLoading = true;
                var workshopId = _selectedWorkshopForEdit.Id;
                var workshopName = NewWorkshop.Trim();

                await Task.Run(() => _dbService.UpdateWorkshop(workshopId, workshopName));

                // Reference lists reload first, then employees, since employee rows carry a
                // WorkshopName that may now differ.
                await LoadDictionaries();
                await LoadData(); // Перезагружаем сотрудников для обновления отображения
                NewWorkshop = string.Empty;
                SelectedWorkshopForEdit = null;
                UpdateStatusBar(Workshops.Count, "цехов", $"✓ Цех обновлён на: {workshopName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при обновлении цеха: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Проверяет, можно ли обновить цех.
        /// </summary>
        private bool CanUpdateWorkshop()
        {
            // The name comparison is exact and uses the untrimmed text. Example: with "Цех 1"
            // selected, the text "Цех 1" disables the update, "Цех 2" enables it, and "Цех 1 "
            // also enables it although the trimmed name saved is unchanged.
            return _selectedWorkshopForEdit != null &&
                   !string.IsNullOrWhiteSpace(NewWorkshop) &&
                   _selectedWorkshopForEdit.Name != NewWorkshop;
        }

        /// <summary>
        /// Удаляет выбранный цех.
        /// </summary>
        private async void DeleteWorkshop()
        {
            // The employee count is queried before any confirmation, and a workshop with one or
            // more employees is refused with a warning that names the count.
            if (_selectedWorkshopForEdit == null) return;

            var count = await Task.Run(() => _dbService.GetEmployeeCountInWorkshop(_selectedWorkshopForEdit.Id));
            if (count > 0)
            {
                ShowWarning(
                    $"В цехе '{_selectedWorkshopForEdit.Name}' работают {count} сотрудников.\n" +
                    "Удалить цех невозможно, пока в нём есть сотрудники.",
                    "Невозможно удалить");
                return;
            }

            // Id and name are copied before the confirmation and the await, and the name is reused
            // in the status message after the selection is cleared.
            var workshopId = _selectedWorkshopForEdit.Id;
            var workshopName = _selectedWorkshopForEdit.Name;

            if (!Confirm("Удалить цех '" + workshopName + "'?", "Подтверждение")) return;

            try
            {
                IsLoading = true;
                await Task.Run(() => _dbService.DeleteWorkshop(workshopId));

                // Employees are not reloaded here, since the count check means no employee
                // referred to the deleted workshop.
                await LoadDictionaries();
                NewWorkshop = string.Empty;
                SelectedWorkshopForEdit = null;
                UpdateStatusBar(Workshops.Count, "цехов", $"✓ Цех удалён: {workshopName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при удалении цеха: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Проверяет, можно ли удалить цех.
        /// </summary>
        private bool CanDeleteWorkshop()
        {
            return _selectedWorkshopForEdit != null;
        }

        /// <summary>
        /// Добавляет новую должность.
        /// </summary>
        private async void AddPosition()
        {
            // Mirrors AddWorkshop for positions: a blank name returns silently and the trimmed
            // name is kept for the status message.
            if (string.IsNullOrWhiteSpace(NewPosition)) return;

            try
            {
                IsLoading = true;
                var positionName = NewPosition.Trim();

                await Task.Run(() => _dbService.AddPosition(positionName));

                await LoadDictionaries();
                NewPosition = string.Empty;
                SelectedPositionForEdit = null;
                UpdateStatusBar(Positions.Count, "должностей", $"✓ Добавлена должность: {positionName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при добавлении должности: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Обновляет существующую должность.
        /// </summary>
        private async void UpdatePosition()
        {
            if (_selectedPositionForEdit == null || string.IsNullOrWhiteSpace(NewPosition)) return;

            try
            {
                IsLoading = true;
                var positionId = _selectedPositionForEdit.Id;
                var positionName = NewPosition.Trim();

                await Task.Run(() => _dbService.UpdatePosition(positionId, positionName));

                // As with workshops, the employee list is reloaded after the positions so rows
                // pick up the renamed position.
                await LoadDictionaries();
                await LoadData(); // Перезагружаем сотрудников для обновления отображения
                NewPosition = string.Empty;
                SelectedPositionForEdit = null;
                UpdateStatusBar(Positions.Count, "должностей", $"✓ Должность обновлена на: {positionName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при обновлении должности: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Проверяет, можно ли обновить должность.
        /// </summary>
        private bool CanUpdatePosition()
        {
            // Same exact, untrimmed comparison as CanUpdateWorkshop: the update is enabled only
            // when the text differs from the selected position's current name.
            return _selectedPositionForEdit != null &&
                   !string.IsNullOrWhiteSpace(NewPosition) &&
                   _selectedPositionForEdit.Name != NewPosition;
        }

        /// <summary>
        /// Удаляет выбранную должность.
        /// </summary>
        private async void DeletePosition()
        {
            if (_selectedPositionForEdit == null) return;

            // A position held by one or more employees cannot be deleted; the count check comes
            // before the user is asked to confirm.
            var count = await Task.Run(() => _dbService.GetEmployeeCountInPosition(_selectedPositionForEdit.Id));
            if (count > 0)
            {
                ShowWarning(
                    $"Должность '{_selectedPositionForEdit.Name}' занимают {count} сотрудников.\n" +
                    "Удалить должность невозможно, пока она назначена сотрудникам.",
                    "Невозможно удалить");
                return;
            }

            var positionId = _selectedPositionForEdit.Id;
            var positionName = _selectedPositionForEdit.Name;

            if (!Confirm("Удалить должность '" + positionName + "'?", "Подтверждение")) return;

            try
            {
                IsLoading = true;
                await Task.Run(() => _dbService.DeletePosition(positionId));

                // Only the reference lists reload, because no employee held the deleted position.
                await LoadDictionaries();
                NewPosition = string.Empty;
                SelectedPositionForEdit = null;
                UpdateStatusBar(Positions.Count, "должностей", $"✓ Должность удалена: {positionName}");
            }
            catch (Exception ex)
            {
                ShowError("Ошибка при удалении должности: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Проверяет, можно ли удалить должность.
        /// </summary>
        private bool CanDeletePosition()
        {
            // Enabled whenever a position is selected; whether deletion is allowed is decided
            // later by the employee count inside DeletePosition.
            return _selectedPositionForEdit != null;
        }

        #endregion
    }
}

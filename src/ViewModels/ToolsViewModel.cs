/*
 * Backs the tools page: the full tool list read from DatabaseService is kept in _allTools, and
 * ApplyFilters rebuilds the bound Tools collection from it whenever the search text or a filter
 * choice changes. Selecting a tool copies it into CurrentTool, the edit buffer that the add,
 * update, scrap and QR commands read, and each successful tool write reloads the list and clears
 * that buffer. The name and model dictionaries feed both the edit lists and the filter lists.
 * Scanned codes, from the shared ScannerService event or typed into ScannerData, are decoded and
 * matched against the full list to select a tool, and Dispose detaches from the scanner.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using InstrumentAI.Data;
using InstrumentAI.Models;
using InstrumentAI.Services;

namespace InstrumentAI.ViewModels
{
    public class ToolsViewModel : BaseViewModel, IDisposable
    {
        #region Поля
        /// <summary>
        /// Every load and write in this class goes through this one service instance.
        /// </summary>
        private readonly DatabaseService _dbService = new DatabaseService();

        private bool _isLoading;
        private bool _isFiltering;
        /// <summary>
        /// The filtered rows shown to the user; ApplyFilters clears and refills this collection in
        /// place from _allTools.
        /// </summary>
        private ObservableCollection<Tool> _tools = new ObservableCollection<Tool>();
        /// <summary>
        /// Every tool from the last LoadData; filtering reads from it, and scanning matches against
        /// it, so tools hidden by the filters can still be found.
        /// </summary>
        private ObservableCollection<Tool> _allTools = new ObservableCollection<Tool>();
        private ObservableCollection<ToolName> _toolNames = new ObservableCollection<ToolName>();
        private ObservableCollection<ToolModel> _toolModels = new ObservableCollection<ToolModel>();
        private ObservableCollection<string> _statuses = new ObservableCollection<string>();

        private string _searchText = string.Empty;
        private Tool _selectedTool;
        /// <summary>
        /// The edit buffer bound to the form; it is replaced by a copy of each new selection and by
        /// a fresh Tool in ClearFields.
        /// </summary>
        private Tool _currentTool = new Tool();

        private string _newToolName = string.Empty;
        private string _newToolModel = string.Empty;
        private ToolName _selectedToolNameForEdit;
        private ToolModel _selectedToolModelForEdit;

        private string _qrValidationMessage = string.Empty;
        private bool _isQrNumberValid;

        private string _scannerData = string.Empty;
        private string _scanStatus = string.Empty;
        private bool _isScanSuccess;
        private bool _scannerConnected;

        /// <summary>
        /// The text "Все" means no filter: ApplyFilters skips a criterion whose selection equals
        /// it, and LoadFilters puts it first in each list.
        /// </summary>
        private string _selectedFilterName = "Все";
        private string _selectedFilterModel = "Все";
        private string _selectedFilterStatus = "Все";

        private System.Collections.Generic.List<string> _filterNames = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<string> _filterModels = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<string> _filterStatuses = new System.Collections.Generic.List<string>();
        #endregion

        #region Свойства
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool IsFiltering
        {
            get => _isFiltering;
            set => SetProperty(ref _isFiltering, value);
        }

        public ObservableCollection<Tool> Tools
        {
            get => _tools;
            set => SetProperty(ref _tools, value);
        }

        public ObservableCollection<ToolName> ToolNames
        {
            get => _toolNames;
            set => SetProperty(ref _toolNames, value);
        }

        public ObservableCollection<ToolModel> ToolModels
        {
            get => _toolModels;
            set => SetProperty(ref _toolModels, value);
        }

        public ObservableCollection<string> Statuses
        {
            get => _statuses;
            set => SetProperty(ref _statuses, value);
        }

        public Tool SelectedTool
        {
            get => _selectedTool;
            set
            {
                // The copy is made only when the selection really changes to a non-null tool, so
                // editing the buffer leaves the listed row unchanged until a save reloads the
                // list; clearing the selection keeps the current buffer.
                if (SetProperty(ref _selectedTool, value) && value != null)
                {
                    CurrentTool = new Tool
                    {
                        Id = value.Id,
                        NameId = value.NameId,
                        ModelId = value.ModelId,
                        Name = value.Name,
                        Model = value.Model,
                        InventoryNumber = value.InventoryNumber,
                        Status = value.Status
                    };
                }
            }
        }

        public Tool CurrentTool
        {
            get => _currentTool;
            set => SetProperty(ref _currentTool, value);
        }

        public string SearchText
        {
            get => _searchText;
            // Refilters only when SetProperty reports a change.
            set { if (SetProperty(ref _searchText, value)) ApplyFilters(); }
        }

        public string NewToolName
        {
            get => _newToolName;
            set => SetProperty(ref _newToolName, value);
        }

        public string NewToolModel
        {
            get => _newToolModel;
            set => SetProperty(ref _newToolModel, value);
        }

        public ToolName SelectedToolNameForEdit
        {
            get => _selectedToolNameForEdit;
            set
            {
                // Picking an entry copies its text into the edit box; the null assignment made
                // after each successful add, update or delete leaves the already emptied box as it
                // is.
                if (SetProperty(ref _selectedToolNameForEdit, value) && value != null)
                    NewToolName = value.Name;
            }
        }

        public ToolModel SelectedToolModelForEdit
        {
            get => _selectedToolModelForEdit;
            set
            {
                if (SetProperty(ref _selectedToolModelForEdit, value) && value != null)
                    NewToolModel = value.Model;
            }
        }

        public string QrValidationMessage
        {
            get => _qrValidationMessage;
            set => SetProperty(ref _qrValidationMessage, value);
        }

        public bool IsQrNumberValid
        {
            get => _isQrNumberValid;
            set => SetProperty(ref _isQrNumberValid, value);
        }

        public string ScannerData
        {
            get => _scannerData;
            // Non-blank text is processed as a scan at once; ProcessScannedData resets this
            // property to an empty string after a match, and the blank check keeps that reset from
            // being processed again.
            set { if (SetProperty(ref _scannerData, value) && !string.IsNullOrWhiteSpace(value)) ProcessScannedData(value); }
        }

        public string ScanStatus
        {
            get => _scanStatus;
            set => SetProperty(ref _scanStatus, value);
        }

        public bool IsScanSuccess
        {
            get => _isScanSuccess;
            set => SetProperty(ref _isScanSuccess, value);
        }

        public bool ScannerConnected
        {
            get => _scannerConnected;
            set => SetProperty(ref _scannerConnected, value);
        }

        public string SelectedFilterName
        {
            get => _selectedFilterName;
            set { if (SetProperty(ref _selectedFilterName, value)) ApplyFilters(); }
        }

        public string SelectedFilterModel
        {
            get => _selectedFilterModel;
            set { if (SetProperty(ref _selectedFilterModel, value)) ApplyFilters(); }
        }

        public string SelectedFilterStatus
        {
            get => _selectedFilterStatus;
            set { if (SetProperty(ref _selectedFilterStatus, value)) ApplyFilters(); }
        }

        public System.Collections.Generic.List<string> FilterNames
        {
            get => _filterNames;
            set => SetProperty(ref _filterNames, value);
        }

        public System.Collections.Generic.List<string> FilterModels
        {
            get => _filterModels;
            set => SetProperty(ref _filterModels, value);
        }

        public System.Collections.Generic.List<string> FilterStatuses
        {
            get => _filterStatuses;
            set => SetProperty(ref _filterStatuses, value);
        }

        /// <summary>
        /// Update, delete and scrap are gated by predicates on the selection; the add commands have
        /// none and validate inside their handlers.
        /// </summary>
        public ICommand AddToolCommand { get; }
        public ICommand UpdateToolCommand { get; }
        public ICommand DeleteToolCommand { get; }
        public ICommand ScrapeToolCommand { get; }
        public ICommand ClearFieldsCommand { get; }
        public ICommand ClearSearchCommand { get; }

        public ICommand AddToolNameCommand { get; }
        public ICommand UpdateToolNameCommand { get; }
        public ICommand DeleteToolNameCommand { get; }

        public ICommand AddToolModelCommand { get; }
        public ICommand UpdateToolModelCommand { get; }
        public ICommand DeleteToolModelCommand { get; }

        public ICommand CheckInventoryNumberCommand { get; }
        public ICommand GenerateInventoryNumberCommand { get; }
        public ICommand PrintQrCommand { get; }

        public ICommand ApplyFiltersCommand { get; }
        public ICommand ResetFiltersCommand { get; }
        #endregion

        #region Конструктор
        public ToolsViewModel()
        {
            AddToolCommand            = new RelayCommand(AddTool);
            UpdateToolCommand         = new RelayCommand(UpdateTool, CanUpdateOrDelete);
            DeleteToolCommand         = new RelayCommand(DeleteTool, CanUpdateOrDelete);
            ScrapeToolCommand         = new RelayCommand(ScrapeTool, CanScrapeTool);
            ClearFieldsCommand        = new RelayCommand(ClearFields);
            ClearSearchCommand        = new RelayCommand(ClearSearch);

            AddToolNameCommand        = new RelayCommand(AddToolName);
            UpdateToolNameCommand     = new RelayCommand(UpdateToolName, CanUpdateToolName);
            DeleteToolNameCommand     = new RelayCommand(DeleteToolName, CanDeleteToolName);

            AddToolModelCommand       = new RelayCommand(AddToolModel);
            UpdateToolModelCommand    = new RelayCommand(UpdateToolModel, CanUpdateToolModel);
            DeleteToolModelCommand    = new RelayCommand(DeleteToolModel, CanDeleteToolModel);

            CheckInventoryNumberCommand  = new RelayCommand(CheckInventoryNumber);
            GenerateInventoryNumberCommand = new RelayCommand(GenerateInventoryNumber);
            PrintQrCommand               = new RelayCommand(PrintQr);

            ApplyFiltersCommand = new RelayCommand(ApplyFilters);
            ResetFiltersCommand = new RelayCommand(ResetFilters);

            // Подключение сканера
            ConnectScanner();

            // Загрузка данных
            LoadStatuses();
            // ConnectScanner is not awaited, so these loads can run while the connection is still
            // pending and its status fields change later; LoadDictionaries builds the filter lists
            // before LoadData runs the first ApplyFilters.
            LoadDictionaries();
            LoadData();
        }
        #endregion

        #region Сканер
        private async void ConnectScanner()
        {
            try
            {
                var scanner = ScannerService.Instance;
                // The handler is attached before the connect attempt, so it stays subscribed even
                // when ConnectAsync throws; Dispose removes it.
                scanner.DataReceived += OnScannerDataReceived;
                await scanner.ConnectAsync();
                ScannerConnected = true;
                ScanStatus = $"✅ Сканер подключён к {scanner.PortName}";
                IsScanSuccess = true;
            }
            catch (Exception ex)
            {
                // Any exception from the connect is shown in ScanStatus instead of escaping this
                // async void method.
                ScannerConnected = false;
                ScanStatus = $"⚠️ Сканер не подключён: {ex.Message}";
                IsScanSuccess = false;
            }
        }

        private void OnScannerDataReceived(object sender, string data)
        {
            ProcessScannedData(data);
        }
        #endregion

        #region Загрузка данных
        private void LoadData()
        {
            try
            {
                IsLoading = true;
                // The full list is rebuilt from scratch on each load, then ApplyFilters reapplies
                // the current search and filter choices to it.
                _allTools.Clear();

                foreach (var tool in _dbService.GetAllTools())
                    _allTools.Add(tool);

                ApplyFilters();
            }
            catch (Exception ex)
            {
                // When the read fails ApplyFilters is skipped, so Tools keeps its previous rows
                // while the status bar shows a zero count.
                UpdateStatusBar(0, "инструментов", $"Ошибка загрузки: {ex.Message}");
                ShowError($"Ошибка загрузки данных: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void LoadStatuses()
        {
            Statuses.Clear();
            // Показываем только активные статусы для добавления/редактирования
            // "Списан" нельзя назначить вручную — только через кнопку "Списать"
            foreach (var status in _dbService.GetToolStatuses().Where(s => s != "Списан"))
                Statuses.Add(status);
        }

        private void LoadDictionaries()
        {
            try
            {
                // Both dictionaries are reloaded together, so adding or renaming a name also
                // refreshes the models and all three filter lists.
                ToolNames.Clear();
                foreach (var name in _dbService.GetAllToolNames())
                    ToolNames.Add(name);

                ToolModels.Clear();
                foreach (var model in _dbService.GetAllToolModels())
                    ToolModels.Add(model);

                LoadFilters();
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка загрузки справочников: {ex.Message}", "Ошибка");
            }
        }

        private void LoadFilters()
        {
            // New list objects are assigned so each setter raises a change. Names and models are
            // deduplicated and sorted after the leading "Все": names B, A, B give Все, A, B.
            FilterNames = new System.Collections.Generic.List<string> { "Все" };
            FilterNames.AddRange(ToolNames.Select(n => n.Name).Distinct().OrderBy(n => n));

            FilterModels = new System.Collections.Generic.List<string> { "Все" };
            FilterModels.AddRange(ToolModels.Select(m => m.Model).Distinct().OrderBy(m => m));

            FilterStatuses = new System.Collections.Generic.List<string> { "Все" };
            // Statuses keep the service order and include "Списан", so scrapped tools can be
            // filtered even though that status cannot be chosen for editing.
            FilterStatuses.AddRange(_dbService.GetToolStatuses());
        }

        private void ApplyFilters()
        {
            // Criteria are chained lazily and combine with AND; none of them runs until ToList.
            var filtered = _allTools.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                // The search is a case-insensitive prefix match on the inventory number after
                // trimming: " ab" matches AB-12 but not XAB-1, and tools with an empty number drop
                // out.
                var searchLower = _searchText.ToLower().Trim();
                filtered = filtered.Where(t =>
                    !string.IsNullOrEmpty(t.InventoryNumber) &&
                    t.InventoryNumber.ToLower().StartsWith(searchLower));
            }

            // Name, model and status must match exactly, case included.
            if (SelectedFilterName != "Все")
                filtered = filtered.Where(t => t.Name == SelectedFilterName);

            if (SelectedFilterModel != "Все")
                filtered = filtered.Where(t => t.Model == SelectedFilterModel);

            if (SelectedFilterStatus != "Все")
                filtered = filtered.Where(t => t.Status == SelectedFilterStatus);

            var result = filtered.ToList();
            // Tools is cleared and refilled in place, so bindings keep the same collection
            // instance.
            Tools.Clear();
            foreach (var tool in result)
                Tools.Add(tool);

            // This overwrites the status bar with the found count, so a caller that wants its own
            // message must call UpdateStatusBar after any LoadData or ApplyFilters.
            UpdateStatusBar(Tools.Count, "инструментов", $"Найдено {Tools.Count} инструментов");
        }

        private void ResetFilters()
        {
            // The fields are set directly so each filter change does not trigger its own
            // ApplyFilters pass. The list is then refiltered once.
            _selectedFilterName   = "Все"; OnPropertyChanged(nameof(SelectedFilterName));
            _selectedFilterModel  = "Все"; OnPropertyChanged(nameof(SelectedFilterModel));
            _selectedFilterStatus = "Все"; OnPropertyChanged(nameof(SelectedFilterStatus));
            _searchText = string.Empty; OnPropertyChanged(nameof(SearchText));
            ApplyFilters();
        }

        private void ClearSearch()
        {
            // Going through the property makes its setter refilter; ResetFilters writes the field
            // instead.
            SearchText = string.Empty;
        }
        #endregion

        #region Команды инструментов
        private void AddTool()
        {
            // An id of 0 means no name or model has been chosen. The number is checked for
            // uniqueness as it is stored, trimmed.
            if (CurrentTool.NameId == 0 || CurrentTool.ModelId == 0 || string.IsNullOrWhiteSpace(CurrentTool.InventoryNumber))
            {
                ShowWarning("Выберите название, модель и укажите № учёта!", "Внимание");
                return;
            }

            if (!_dbService.IsInventoryNumberUnique(CurrentTool.InventoryNumber.Trim()))
            {
                ShowWarning("Инструмент с таким инвентарным номером уже существует!", "Внимание");
                return;
            }

            try
            {
                IsLoading = true;
                // Only the ids, the trimmed number and the status go into a fresh Tool, so
                // CurrentTool itself is not passed to the service and keeps the user's untrimmed
                // text until ClearFields.
                var toReturn = new Tool
                {
                    NameId          = CurrentTool.NameId,
                    ModelId         = CurrentTool.ModelId,
                    InventoryNumber = CurrentTool.InventoryNumber.Trim(),
                    Status          = CurrentTool.Status
                };
                // The display name is captured before the write and reused for the journal entry
                // and the status message.
                string displayName = toReturn.DisplayName;
                _dbService.AddTool(toReturn);
                _dbService.AddRecentActivity("Добавление", $"Инструмент: {displayName}", "Инструменты");
                LoadData();
                ClearFields();
                // Called after LoadData, because the ApplyFilters inside it overwrites the status
                // bar with the found count.
                UpdateStatusBar(Tools.Count, "инструментов", $"✓ Добавлен инструмент: {displayName}");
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

        private void UpdateTool()
        {
            if (_selectedTool == null) return;

            if (CurrentTool.NameId == 0 || CurrentTool.ModelId == 0 || string.IsNullOrWhiteSpace(CurrentTool.InventoryNumber))
            {
                ShowWarning("Выберите название, модель и укажите № учёта!", "Внимание");
                return;
            }

            // Unlike AddTool, the id of the tool being edited is passed along with the trimmed
            // number.
            if (!_dbService.IsInventoryNumberUnique(CurrentTool.InventoryNumber.Trim(), _currentTool.Id))
            {
                ShowWarning("Инструмент с таким инвентарным номером уже существует!", "Внимание");
                return;
            }

            try
            {
                IsLoading = true;
                // The buffer's id is forced to the selected row's id and its number is trimmed in
                // place, so the object sent to UpdateTool is the bound buffer itself.
                CurrentTool.Id              = _selectedTool.Id;
                CurrentTool.InventoryNumber = CurrentTool.InventoryNumber.Trim();
                string displayName = CurrentTool.DisplayName;
                _dbService.UpdateTool(CurrentTool);
                _dbService.AddRecentActivity("Обновление", $"Инструмент: {displayName}", "Инструменты");
                LoadData();
                // ClearFields runs after LoadData and replaces the buffer and the selection, so
                // the form is empty after a successful update.
                ClearFields();
                UpdateStatusBar(Tools.Count, "инструментов", $"✓ Обновлён инструмент: {displayName}");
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

        private void DeleteTool()
        {
            if (_selectedTool == null) return;

            // Id and display name are captured first because ClearFields later sets _selectedTool
            // to null.
            int id = _selectedTool.Id;
            string displayName = _selectedTool.DisplayName;

            // Declining the confirmation returns before anything is written.
            if (!Confirm($"Вы уверены, что хотите удалить инструмент:\n{displayName}?", "Подтверждение удаления"))
                return;

            try
            {
                IsLoading = true;
                _dbService.DeleteTool(id);
                _dbService.AddRecentActivity("Удаление", $"Инструмент: {displayName}", "Инструменты");
                LoadData();
                ClearFields();
                UpdateStatusBar(Tools.Count, "инструментов", $"✓ Удалён инструмент: {displayName}");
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

        /// <summary>Кнопка «Списать» активна только если выбранный инструмент не списан.</summary>
        private bool CanScrapeTool()
        {
            return _selectedTool != null && _selectedTool.Status != "Списан";
        }

        /// <summary>
        /// Списывает выбранный инструмент: открывает диалог выбора причины и даты,
        /// меняет статус на "Списан" и записывает причину в журнал действий.
        /// </summary>
        private void ScrapeTool()
        {
            if (_selectedTool == null) return;

            int id = _selectedTool.Id;
            string displayName = _selectedTool.DisplayName;

            try
            {
                // Показываем диалог выбора причины списания
                var dialog = new Views.ScrappingDialog(displayName)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };

                // ShowDialog returns a nullable bool; only an explicit true continues, so closing
                // the dialog any other way cancels, and IsLoading is set only after this point.
                if (dialog.ShowDialog() != true) return; // пользователь нажал «Отмена»

                IsLoading = true;
                _dbService.ScrapeTool(id);
                // The reason and the date, formatted dd.MM.yyyy, go only into the journal details
                // and the log; the service call receives just the id.
                string details = $"Инструмент: {displayName}. Причина: {dialog.Reason}. Дата: {dialog.ScrapDate:dd.MM.yyyy}";
                _dbService.AddRecentActivity("Списание", details, "Инструменты");
                LoadData();
                ClearFields();
                UpdateStatusBar(Tools.Count, "инструментов", $"✓ Списан инструмент: {displayName}");
                Services.Logger.Info($"Инструмент списан: {displayName}, причина: {dialog.Reason}");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при списании: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private bool CanUpdateOrDelete()
        {
            // Update and delete share this predicate: both need a selected row.
            return _selectedTool != null;
        }

        private void ClearFields()
        {
            // A fresh Tool replaces the buffer; the selection field is then cleared without its
            // setter and announced, so bindings to SelectedTool see null.
            CurrentTool = new Tool();
            _selectedTool = null;
            QrValidationMessage = string.Empty;
            OnPropertyChanged(nameof(SelectedTool));
        }
        #endregion

        #region Команды названий
        private void AddToolName()
        {
            if (string.IsNullOrWhiteSpace(NewToolName))
                return;

            try
            {
                IsLoading = true;
                // The text is trimmed once and that value is used for both the stored name and the
                // status message.
                string trimmedName = NewToolName.Trim();
                _dbService.AddToolName(trimmedName);
                // Rebuilding the dictionaries also rebuilds the filters, so the new name appears
                // in the edit list and in the name filter.
                LoadDictionaries();
                NewToolName              = string.Empty;
                // The text is emptied first; setting the selection to null leaves NewToolName
                // alone, because the setter copies only non-null entries.
                SelectedToolNameForEdit  = null;
                UpdateStatusBar(ToolNames.Count, "названий", $"✓ Добавлено название: {trimmedName}");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при добавлении названия: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }
        private void UpdateToolName()
        {
            if (_selectedToolNameForEdit == null || string.IsNullOrWhiteSpace(NewToolName))
                return;

            try
            {
                IsLoading = true;
                int    id      = _selectedToolNameForEdit.Id;
                // The old name is kept for the status message, which reads «old» → «new», for
                // example «Drill» → «Hammer».
                string oldName = _selectedToolNameForEdit.Name;
                string newName = NewToolName.Trim();
                _dbService.UpdateToolName(id, newName);
                LoadDictionaries();
                // Tools carry the name and model for display, so the list is reloaded too.
                LoadData();
                NewToolName              = string.Empty;
                SelectedToolNameForEdit  = null;
                UpdateStatusBar(ToolNames.Count, "названий", $"✓ «{oldName}» → «{newName}»");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при обновлении названия: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private bool CanUpdateToolName()
        {
            // Enabled only when the text differs from the stored name; the comparison is exact and
            // untrimmed, so "Drill " counts as different from "Drill" and is then saved trimmed.
            return _selectedToolNameForEdit != null 
                && !string.IsNullOrWhiteSpace(NewToolName)
                && _selectedToolNameForEdit.Name != NewToolName;
        }

        private void DeleteToolName()
        {
            if (_selectedToolNameForEdit == null) return;

            int    id   = _selectedToolNameForEdit.Id;
            string name = _selectedToolNameForEdit.Name;

            // A false result is reported as the name being used by tools, and the dictionaries and
            // the edit box are left as they were.
            if (!_dbService.DeleteToolName(id))
            {
                ShowWarning("Невозможно удалить: это название используется в инструментах!", "Внимание");
                return;
            }

            // Only the dictionaries and filter lists are reloaded here, not the tool list.
            LoadDictionaries();
            NewToolName             = string.Empty;
            SelectedToolNameForEdit = null;
            UpdateStatusBar(ToolNames.Count, "названий", $"✓ Название удалено: {name}");
        }

        private bool CanDeleteToolName()
        {
            return _selectedToolNameForEdit != null;
        }
        #endregion

        #region Команды моделей
        private void AddToolModel()
        {
            if (string.IsNullOrWhiteSpace(NewToolModel))
                return;

            try
            {
                IsLoading = true;
                string trimmedModel = NewToolModel.Trim();
                _dbService.AddToolModel(trimmedModel);
                LoadDictionaries();
                NewToolModel                = string.Empty;
                SelectedToolModelForEdit    = null;
                UpdateStatusBar(ToolModels.Count, "моделей", $"✓ Добавлена модель: {trimmedModel}");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при добавлении модели: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void UpdateToolModel()
        {
            if (_selectedToolModelForEdit == null || string.IsNullOrWhiteSpace(NewToolModel))
                return;

            try
            {
                IsLoading = true;
                // Same flow as UpdateToolName: read the id and old text, store the trimmed text,
                // reload dictionaries and tools, then clear the edit box and the selection.
                int    id       = _selectedToolModelForEdit.Id;
                string oldModel = _selectedToolModelForEdit.Model;
                string newModel = NewToolModel.Trim();
                _dbService.UpdateToolModel(id, newModel);
                LoadDictionaries();
                // Tools carry the name and model for display, so the list is reloaded too.
                LoadData();
                NewToolModel             = string.Empty;
                SelectedToolModelForEdit = null;
                UpdateStatusBar(ToolModels.Count, "моделей", $"✓ «{oldModel}» → «{newModel}»");
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка при обновлении модели: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private bool CanUpdateToolModel()
        {
            // Same rule as CanUpdateToolName, applied to the model text: exact, untrimmed and
            // case-sensitive.
            return _selectedToolModelForEdit != null 
                && !string.IsNullOrWhiteSpace(NewToolModel)
                && _selectedToolModelForEdit.Model != NewToolModel;
        }

        private void DeleteToolModel()
        {
            if (_selectedToolModelForEdit == null) return;

            int    id    = _selectedToolModelForEdit.Id;
            string model = _selectedToolModelForEdit.Model;

            // A false result is reported as the model being used by tools, and nothing is reloaded
            // then.
            if (!_dbService.DeleteToolModel(id))
            {
                ShowWarning("Невозможно удалить: эта модель используется в инструментах!", "Внимание");
                return;
            }

            LoadDictionaries();
            NewToolModel             = string.Empty;
            SelectedToolModelForEdit = null;
            UpdateStatusBar(ToolModels.Count, "моделей", $"✓ Модель удалена: {model}");
        }

        private bool CanDeleteToolModel()
        {
            return _selectedToolModelForEdit != null;
        }
        #endregion

        #region Команды QR
        private void CheckInventoryNumber()
        {
            // The check reads the number currently typed into the edit buffer, untrimmed.
            string query = CurrentTool.InventoryNumber;

            if (string.IsNullOrWhiteSpace(query))
            {
                QrValidationMessage = "Введите номер для проверки";
                IsQrNumberValid = false;
                return;
            }

            // The messages treat the results as numbers starting with the query; the count of
            // results picks one of three outcomes.
            var results = _dbService.FindInventoryNumbers(query);

            if (results.Count == 0)
            {
                QrValidationMessage = $"Номеров, начинающихся с '{query}', не найдено. Можно создать новый.";
                IsQrNumberValid = false;
                return;
            }

            // Exactly one match is taken as the intended number and written back into the buffer:
            // query A1 returning only A12 sets the field to A12 and marks it valid; several
            // matches are listed comma-separated and marked invalid, as is no match.
            if (results.Count == 1)
            {
                QrValidationMessage = $"Найден номер: {results[0]}";
                IsQrNumberValid = true;
                CurrentTool.InventoryNumber = results[0];
            }
            else
            {
                QrValidationMessage = $"Найдено несколько номеров: {string.Join(", ", results)}";
                IsQrNumberValid = false;
            }
        }

        private void GenerateInventoryNumber()
        {
            try
            {
                // The generated number goes straight into the buffer and is marked valid without a
                // further uniqueness check here.
                string newNumber = _dbService.GenerateUniqueInventoryNumber();
                CurrentTool.InventoryNumber = newNumber;
                QrValidationMessage = $"Сгенерирован номер: {newNumber}";
                IsQrNumberValid = true;
            }
            catch (Exception ex)
            {
                // A failure is shown in the validation message instead of a dialog.
                QrValidationMessage = $"Ошибка: {ex.Message}";
                IsQrNumberValid = false;
            }
        }

        private void PrintQr()
        {
            // Printing needs only a non-blank number; name and model may still be unset.
            if (string.IsNullOrWhiteSpace(CurrentTool.InventoryNumber))
            {
                ShowWarning("Нет инвентарного номера для печати QR-кода!", "Внимание");
                return;
            }

            // The window receives the edit buffer itself, not a copy, and is shown modally over
            // the main window.
            var window = new Views.PrintQrWindow(CurrentTool);
            window.Owner = System.Windows.Application.Current.MainWindow;
            window.ShowDialog();
        }

        private void ProcessScannedData(string data)
        {
            // Both scanner events and typed ScannerData arrive here; decoding yields the inventory
            // number, and a blank result is ignored without touching ScanStatus.
            string invNumber = QrCodeService.DecodeToolData(data);
            if (string.IsNullOrWhiteSpace(invNumber)) return;

            // Matching is exact and case-sensitive against the full list, so a tool hidden by the
            // current filters is still found.
            var tool = _allTools.FirstOrDefault(t => t.InventoryNumber == invNumber);
            if (tool != null)
            {
                // Selecting through the property copies the tool into CurrentTool; ScannerData is
                // reset only on success, so after a miss the scanned text stays next to the error.
                SelectedTool = tool;
                ScanStatus = $"✅ Найден: {tool.DisplayName}";
                IsScanSuccess = true;
                ScannerData = string.Empty;
            }
            else
            {
                ScanStatus = $"❌ Инструмент с номером {invNumber} не найден в базе!";
                IsScanSuccess = false;
            }
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// ScannerService is a shared instance: the port is closed only when no other page or card
        /// is still subscribed to it.
        /// </summary>
        public void Dispose()
        {
            var scanner = ScannerService.Instance;
            // The handler is detached before Disconnect, so this view model stops receiving scans.
            scanner.DataReceived -= OnScannerDataReceived;
            scanner.Disconnect();
        }
        #endregion
    }
}

/*
 * Backs an employee card window where a storekeeper issues tools to one employee and takes them
 * back, either by choosing from lists or by scanning a tool code. The constructor loads the
 * storekeeper name, the employee, that employee's current and past issues and the tools free to
 * issue, then connects the shared scanner singleton. Scans arrive through the scanner's
 * DataReceived event or the ScannedData property, and both go to ProcessScannedData, which only
 * preselects an item. The issue and return commands then write to the database and reload the
 * lists, and Close runs Dispose to detach from and disconnect the scanner.
 */
using InstrumentAI.Data;
using InstrumentAI.Models;
using InstrumentAI.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace InstrumentAI.ViewModels
{
    /// <summary>
    /// Holds the card's selections, form inputs and status text for binding; it owns a subscription
    /// to the shared scanner, which Dispose releases.
    /// </summary>
    public class EmployeeCardViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Set by the view to close its window; Close invokes it after Dispose, and a null value
        /// just skips closing.
        /// </summary>
        public Action? CloseAction { get; set; }

        /// <summary>
        /// Each card creates its own database service instance.
        /// </summary>
        private readonly DatabaseService _dbService = new DatabaseService();
        /// <summary>
        /// Name recorded as the issuer of every tool; this default stays when settings have no name
        /// or cannot be loaded.
        /// </summary>
        private string _storekeeperName = "Система";

        private Employee _employee;
        private ObservableCollection<ToolIssue> _currentIssues = new ObservableCollection<ToolIssue>();
        private ObservableCollection<ToolIssue> _historyIssues = new ObservableCollection<ToolIssue>();
        private ObservableCollection<Tool> _availableTools = new ObservableCollection<Tool>();
        private Tool? _selectedToolForIssue;
        private ToolIssue? _selectedIssueForReturn;
        private string _issueNotes = string.Empty;
        /// <summary>
        /// Both dates default to the day the card was built, formatted as day.month.year text, and
        /// go to the database as entered, without parsing here.
        /// </summary>
        private string _issueDate = DateTime.Now.ToString("dd.MM.yyyy");
        private string _plannedReturnDate = string.Empty;
        private string _returnReason = string.Empty;
        private string _returnDate = DateTime.Now.ToString("dd.MM.yyyy");
        private string _scannedData = string.Empty;
        private string _scannerStatus = string.Empty;
        private bool _isScanSuccess;

        public EmployeeCardViewModel(int employeeId)
        {
            // The storekeeper name is loaded first, and the employee before the lists, because
            // each list query uses _employee.Id.
            LoadStorekeeper();
            _employee = LoadEmployee(employeeId);
            IssueToolCommand = new RelayCommand(IssueTool, CanIssueTool);
            ReturnToolCommand = new RelayCommand(ReturnTool, CanReturnTool);
            CloseCommand = new RelayCommand(Close);
            ClearScannedDataCommand = new RelayCommand(ClearScannedData);

            LoadCurrentIssues();
            LoadHistoryIssues();
            LoadAvailableTools();
            // Started last and not awaited; when the connection succeeds its status text replaces
            // any error text the loaders set.
            ConnectScanner();
        }

        public Employee Employee
        {
            get => _employee;
            set => SetProperty(ref _employee, value);
        }

        public ObservableCollection<ToolIssue> CurrentIssues
        {
            get => _currentIssues;
            set => SetProperty(ref _currentIssues, value);
        }

        public ObservableCollection<ToolIssue> HistoryIssues
        {
            get => _historyIssues;
            set => SetProperty(ref _historyIssues, value);
        }

        public ObservableCollection<Tool> AvailableTools
        {
            get => _availableTools;
            set => SetProperty(ref _availableTools, value);
        }

        public Tool? SelectedToolForIssue
        {
            get => _selectedToolForIssue;
            set => SetProperty(ref _selectedToolForIssue, value);
        }

        public ToolIssue? SelectedIssueForReturn
        {
            get => _selectedIssueForReturn;
            set => SetProperty(ref _selectedIssueForReturn, value);
        }

        public string IssueNotes
        {
            get => _issueNotes;
            set => SetProperty(ref _issueNotes, value);
        }

        public string IssueDate
        {
            get => _issueDate;
            set => SetProperty(ref _issueDate, value);
        }

        public string PlannedReturnDate
        {
            get => _plannedReturnDate;
            set => SetProperty(ref _plannedReturnDate, value);
        }

        public string ReturnReason
        {
            get => _returnReason;
            set
            {
                // Raises WPF's RequerySuggested only when the text actually changed, so commands
                // listening to it re-check CanReturnTool, which depends on this text.
                if (SetProperty(ref _returnReason, value))
                    CommandManager.InvalidateRequerySuggested();
            }
        }

        public string ReturnDate
        {
            get => _returnDate;
            set => SetProperty(ref _returnDate, value);
        }

        public string ScannedData
        {
            get => _scannedData;
            set
            {
                // Processing runs only on a real change to non-blank text, so clearing the field
                // to empty never triggers a lookup.
                if (SetProperty(ref _scannedData, value))
                {
                    if (!string.IsNullOrWhiteSpace(value))
                        ProcessScannedData(value);
                }
            }
        }

        public string ScannerStatus
        {
            get => _scannerStatus;
            set => SetProperty(ref _scannerStatus, value);
        }

        public bool IsScanSuccess
        {
            get => _isScanSuccess;
            set => SetProperty(ref _isScanSuccess, value);
        }

        public ICommand IssueToolCommand { get; }
        public ICommand ReturnToolCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand ClearScannedDataCommand { get; }

        private void LoadStorekeeper()
        {
            try
            {
                var settings = _dbService.LoadCompanySettings();
                if (!string.IsNullOrWhiteSpace(settings.StorekeeperName))
                    _storekeeperName = settings.StorekeeperName;
            }
            catch
            {
                _storekeeperName = "Система";
            }
        }

        /// <summary>
        /// Fetches every employee and filters by Id in memory; a missing employee or a failed load
        /// yields a placeholder keeping the requested Id, so later queries still use that Id.
        /// </summary>
        private Employee LoadEmployee(int employeeId)
        {
            try
            {
                var allEmployees = _dbService.GetAllEmployees();
                var employee = allEmployees.FirstOrDefault(e => e.Id == employeeId);

                if (employee != null)
                    return employee;

                return new Employee
                {
                    Id = employeeId,
                    FullName = "Неизвестный сотрудник",
                    WorkshopName = "-",
                    PositionName = "-",
                    Phone = "-"
                };
            }
            catch (Exception ex)
            {
                ScannerStatus = $"⚠️ Ошибка загрузки сотрудника: {ex.Message}";
                return new Employee
                {
                    Id = employeeId,
                    FullName = "Ошибка загрузки",
                    WorkshopName = "-",
                    PositionName = "-",
                    Phone = "-"
                };
            }
        }

        /// <summary>
        /// The three loaders clear their collection and refill it in place rather than replacing
        /// it, so bindings keep the same instance; on failure the list stays empty and only the
        /// status text reports it.
        /// </summary>
        private void LoadCurrentIssues()
        {
            try
            {
                CurrentIssues.Clear();
                var issues = _dbService.GetCurrentIssuesByEmployee(_employee.Id);
                foreach (var issue in issues)
                    CurrentIssues.Add(issue);
            }
            catch (Exception ex)
            {
                ScannerStatus = $"⚠️ Ошибка загрузки текущих выдач: {ex.Message}";
            }
        }

        private void LoadHistoryIssues()
        {
            try
            {
                HistoryIssues.Clear();
                var history = _dbService.GetHistoryIssuesByEmployee(_employee.Id);
                foreach (var issue in history)
                    HistoryIssues.Add(issue);
            }
            catch (Exception ex)
            {
                ScannerStatus = $"⚠️ Ошибка загрузки истории: {ex.Message}";
            }
        }

        private void LoadAvailableTools()
        {
            try
            {
                AvailableTools.Clear();
                var tools = _dbService.GetAvailableTools();
                foreach (var tool in tools)
                    AvailableTools.Add(tool);
            }
            catch (Exception ex)
            {
                ScannerStatus = $"⚠️ Ошибка загрузки доступных инструментов: {ex.Message}";
            }
        }

        /// <summary>
        /// Async void, so the constructor returns before connecting finishes; all failures are
        /// caught here and shown as status.
        /// </summary>
        private async void ConnectScanner()
        {
            try
            {
                var scannerService = ScannerService.Instance;
                // The handler is attached before connecting and stays attached even if connecting
                // fails, until Dispose removes it.
                scannerService.DataReceived += OnScannerDataReceived;
                await scannerService.ConnectAsync(null, null);
                ScannerStatus = "✅ Сканер готов к сканированию";
                IsScanSuccess = true;
            }
            catch (Exception ex)
            {
                ScannerStatus = $"⚠️ Сканер не подключён: {ex.Message}";
                IsScanSuccess = false;
            }
        }

        private void OnScannerDataReceived(object? sender, string data)
        {
            ProcessScannedData(data);
        }

        /// <summary>
        /// Decodes the scan to an inventory number, which must match exactly. Free tools are
        /// checked first, then this employee's open issues: a number in AvailableTools preselects
        /// it for issue, one in CurrentIssues preselects it for return, and anything else is
        /// reported as not found.
        /// </summary>
        private void ProcessScannedData(string scannedData)
        {
            string invNumber = QrCodeService.DecodeToolData(scannedData);
            // Undecodable or blank input is ignored silently, leaving status and selection
            // unchanged.
            if (string.IsNullOrWhiteSpace(invNumber)) return;

            var tool = AvailableTools.FirstOrDefault(t => t.InventoryNumber == invNumber);
            if (tool != null)
            {
                SelectedToolForIssue = tool;
                ScannerStatus = $"✅ Выбран для выдачи: {tool.DisplayName}";
                IsScanSuccess = true;
                return;
            }

            var issue = CurrentIssues.FirstOrDefault(i => i.InventoryNumber == invNumber);
            if (issue != null)
            {
                SelectedIssueForReturn = issue;
                ScannerStatus = $"✅ Выбран для возврата: {issue.ToolName}";
                IsScanSuccess = true;
                return;
            }

            ScannerStatus = $"❌ Инструмент с номером '{invNumber}' не найден!";
            IsScanSuccess = false;
        }

        private bool CanIssueTool()
        {
            return SelectedToolForIssue != null;
        }

        private void IssueTool()
        {
            // Re-checked here because the command can still be executed directly without a
            // CanExecute check.
            if (SelectedToolForIssue == null)
            {
                ScannerStatus = "⚠️ Выберите инструмент для выдачи!";
                return;
            }

            try
            {
                // Values are captured before the call because SelectedToolForIssue is cleared
                // below while the name is still needed for the message and activity entry.
                int toolId = SelectedToolForIssue.Id;
                string toolName = SelectedToolForIssue.DisplayName;
                string employeeName = _employee.FullName;

                _dbService.IssueTool(
                    toolId,
                    _employee.Id,
                    IssueDate,
                    string.IsNullOrWhiteSpace(PlannedReturnDate) ? null : PlannedReturnDate,
                    string.IsNullOrWhiteSpace(IssueNotes) ? null : IssueNotes,
                    _storekeeperName
                );

                LoadCurrentIssues();
                // History is not reloaded on issue; only a return moves a record into it.
                LoadAvailableTools();
                ScannerStatus = $"✅ Инструмент выдан: {toolName} (выдал: {_storekeeperName})";

                SelectedToolForIssue = null;
                IssueNotes = string.Empty;
                PlannedReturnDate = string.Empty;
                // Also starts the delayed reset of the success flag.
                ClearScannedData();

                // The activity entry is written last, after the lists and inputs are refreshed,
                // so a failure here cannot leave the issued tool selectable for a second issue;
                // the tool stays issued while the error text is shown.
                _dbService.AddRecentActivity(
                    "Выдача",
                    $"{employeeName} взял {toolName}",
                    "Выдача"
                );
            }
            catch (Exception ex)
            {
                ScannerStatus = $"❌ Ошибка при выдаче: {ex.Message}";
            }
        }

        private bool CanReturnTool()
        {
            // A return needs both a selected issue and a non-blank reason.
            return SelectedIssueForReturn != null && !string.IsNullOrWhiteSpace(ReturnReason);
        }

        private void ReturnTool()
        {
            if (SelectedIssueForReturn == null || string.IsNullOrWhiteSpace(ReturnReason))
            {
                ScannerStatus = "⚠️ Выберите инструмент и укажите причину возврата!";
                return;
            }

            try
            {
                var issue = SelectedIssueForReturn;
                string toolName = issue.DisplayName;
                string employeeName = _employee.FullName;
                int issueId = issue.Id;
                string returnReason = ReturnReason;
                string returnDate = ReturnDate;

                // The activity entry comes right after the return and before the refresh, so if
                // writing it throws, the lists are not reloaded and the selection and reason
                // remain as entered.
                _dbService.ReturnTool(issueId, returnDate, returnReason);

                _dbService.AddRecentActivity(
                    "Возврат",
                    $"{employeeName} вернул {toolName}",
                    "Возврат"
                );

                LoadCurrentIssues();
                LoadHistoryIssues();
                // All three lists reload because a return both closes an open issue and frees the
                // tool.
                LoadAvailableTools();
                ScannerStatus = $"✅ Инструмент возвращён: {toolName}";

                SelectedIssueForReturn = null;
                // Clearing the reason raises the requery, so the return command disables again;
                // ReturnDate is kept for the next return.
                ReturnReason = string.Empty;
            }
            catch (Exception ex)
            {
                ScannerStatus = $"❌ Ошибка при возврате: {ex.Message}";
            }
        }

        private void ClearScannedData()
        {
            // Setting blank text skips scan processing through the setter's guard.
            ScannedData = string.Empty;
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                // The delay continuation runs off the UI thread, so the flag reset is marshalled
                // back through the dispatcher two seconds later; without a running WPF application
                // nothing is scheduled and the flag stays as is.
                Task.Delay(2000).ContinueWith(_ =>
                {
                    return dispatcher.BeginInvoke(new Action(() => { IsScanSuccess = false; }));
                });
            }
        }

        private void Close()
        {
            // Detaching from the scanner happens before the window closes, so no scan reaches a
            // card that is going away.
            Dispose();
            CloseAction?.Invoke();
        }

        public void Dispose()
        {
            var scannerService = ScannerService.Instance;
            scannerService.DataReceived -= OnScannerDataReceived;
            // The scanner is a shared singleton, so this disconnects it for every user of
            // ScannerService, not only this card.
            scannerService.Disconnect();
        }
    }
}

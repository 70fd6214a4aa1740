/*
 * Feeds the dashboard screen by reading the company name, six counts from the SQLite tables and
 * the latest activity-log entries, and publishing each through change-notifying properties.
 * LoadData runs the three loaders in a fixed order inside one try block, so a failure in
 * statistics leaves activities unloaded. The company-name step catches its own errors instead.
 * Each activity record is wrapped in a DashboardActivity that carries a short time, a display date
 * and an icon.
 */
using System;
using System.Collections.ObjectModel;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.ViewModels
{
    public class DashboardViewModel : BaseViewModel
    {
        private readonly DatabaseService _dbService = new();
        private StatisticsModel _statistics = new();
        private string _companyName = string.Empty;
        private ObservableCollection<DashboardActivity> _recentActivities = new();
        private bool _isLoading = false;
        private string _statusMessage = "Готово";

        public DashboardViewModel()
        {
            // Loads synchronously, so the view model is populated, or has already reported an
            // error, before the constructor returns.
            LoadData();
        }

        #region Properties

        public StatisticsModel Statistics
        {
            get => _statistics;
            set => SetProperty(ref _statistics, value);
        }

        public string CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        public ObservableCollection<DashboardActivity> RecentActivities
        {
            get => _recentActivities;
            set => SetProperty(ref _recentActivities, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        #endregion

        public void RefreshData() => LoadData();
        /// <summary>
        /// These two narrower refreshes call their loaders directly, without LoadData's try/catch
        /// or IsLoading toggling, so their exceptions reach the caller.
        /// </summary>
        public void RefreshStatistics() => LoadStatistics();
        public void RefreshActivities() => LoadRecentActivities();

        private void LoadData()
        {
            try
            {
                IsLoading = true;
                StatusMessage = "Загрузка данных...";

                LoadCompanyData();
                LoadStatistics();
                LoadRecentActivities();

                StatusMessage = $"Данные обновлены {DateTime.Now:HH:mm:ss}";
            }
            catch (Exception ex)
            {
                StatusMessage = "Ошибка загрузки данных";
                ShowError($"Ошибка загрузки данных дашборда: {ex.Message}", "Ошибка");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void LoadCompanyData()
        {
            try
            {
                // A failure while reading settings falls back to a fixed default name rather than
                // aborting the whole dashboard load.
                var settings = _dbService.LoadCompanySettings();
                CompanyName = settings.CompanyName;
            }
            catch (Exception)
            {
                CompanyName = "Предприятие";
            }
        }

        private void LoadStatistics()
        {
            // The model is replaced as a whole rather than mutated, so bindings see the new counts
            // through the Statistics setter. Each count is a separate query on its own connection,
            // and tool statuses must match the stored Status text exactly.
            Statistics = new StatisticsModel
            {
                TotalEmployees = CountScalar("SELECT COUNT(*) FROM employees"),
                ActiveEmployees = CountScalar("SELECT COUNT(*) FROM employees WHERE Status = 'active'"),
                TotalTools = CountScalar("SELECT COUNT(*) FROM tools"),
                AvailableTools = CountScalar("SELECT COUNT(*) FROM tools WHERE Status = 'На складе'"),
                IssuedTools = CountScalar("SELECT COUNT(*) FROM tools WHERE Status = 'Выдан'"),
                RepairTools = CountScalar("SELECT COUNT(*) FROM tools WHERE Status = 'В ремонте'")
            };
        }

        private int CountScalar(string sql)
        {
            using var conn = new Microsoft.Data.Sqlite.SqliteConnection(_dbService.ConnectionString);
            conn.Open();
            using var cmd = new Microsoft.Data.Sqlite.SqliteCommand(sql, conn);
            // SQLite returns COUNT(*) as a 64-bit integer, which Convert.ToInt32 narrows to int.
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        private void LoadRecentActivities()
        {
            // The same collection instance is cleared and refilled rather than replaced, so a
            // bound list sees a reset followed by one add per record.
            RecentActivities.Clear();
            var activities = _dbService.GetRecentActivities(40);
            foreach (var a in activities)
            {
                // This placeholder stays when ActivityDate cannot be parsed. For a parsable value
                // whose time is 14:05:30, the column shows 14:05.
                string timeFormatted = "--:--";
                if (DateTime.TryParse(a.ActivityDate, out var dt))
                    timeFormatted = dt.ToString("HH:mm");

                RecentActivities.Add(new DashboardActivity
                {
                    Time = timeFormatted,
                    FullDate = a.ActivityDate,
                    Description = $"{a.ActionType}: {a.Details}",
                    Icon = GetIconForModule(a.Module)
                });
            }
        }

        private static string GetIconForModule(string module)
        {
            // The module name must match exactly, case included. Any other value falls through to
            // the generic clipboard icon.
            return module switch
            {
                "Сотрудники" => "👤",
                "Инструменты" => "🛠️",
                "Выдача" => "📤",
                "Возврат" => "📥",
                "Оборудование" => "📦",
                "ТО" => "🔧",
                _ => "📋"
            };
        }
    }

    public class DashboardActivity : BaseViewModel
    {
        private string _time = string.Empty;
        private string _description = string.Empty;
        private string _icon = string.Empty;
        private string _fullDate = string.Empty;

        public string Time
        {
            get => _time;
            set => SetProperty(ref _time, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }

        public string FullDate
        {
            get => _fullDate;
            // DisplayDate has no backing field, so a change to FullDate must also announce
            // DisplayDate for bindings to refresh.
            set { if (SetProperty(ref _fullDate, value)) OnPropertyChanged(nameof(DisplayDate)); }
        }

        public string DisplayDate
        {
            get
            {
                // Parsing follows the current culture. An empty or unparsable FullDate yields an
                // empty string rather than a placeholder.
                if (DateTime.TryParse(FullDate, out var dt))
                    return dt.ToString("dd.MM.yyyy");
                return string.Empty;
            }
        }
    }
}

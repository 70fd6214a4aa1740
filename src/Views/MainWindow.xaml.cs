/*
 * Hosts the main shell: a frame that swaps between dashboard, employee, tool, report and equipment
 * pages, plus menu handlers that open modal dialogs, switch the colour theme, and create or open
 * backups. The constructor loads company settings into a MainViewModel used as DataContext,
 * applies the theme, then wires an UpdateService whose check, progress, completion and error
 * events come back to the UI thread as view-model status changes. A downloaded installer can be
 * launched from the status bar or while the window is closing. The Closed handler detaches and
 * disposes the update service.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using InstrumentAI.Data;
using InstrumentAI.Services;
using InstrumentAI.Models;
using InstrumentAI.ViewModels;

namespace InstrumentAI.Views
{
    public partial class MainWindow : Window
    {
        private readonly DatabaseService _dbService;
        /// <summary>
        /// Stays null if construction in InitializeUpdateService throws, so every update path
        /// null-checks it before use.
        /// </summary>
        private UpdateService? _updateService;
        /// <summary>
        /// Holds the settings view model while its dialog is open so OnSettingsWindowClosed can
        /// detach the SettingsSaved handler it subscribed.
        /// </summary>
        private CompanySettingsViewModel? _currentSettingsViewModel;
        /// <summary>
        /// Set just before a deliberate Application.Current.Shutdown so that OnClosing, which that
        /// shutdown triggers, skips its install prompt.
        /// </summary>
        private bool _isClosing = false;
        /// <summary>
        /// Guards CheckForUpdatesAsync against overlapping or repeated runs; it is set before the
        /// first await and reset only on failure.
        /// </summary>
        private bool _isUpdateCheckPerformed = false;

        public MainWindow()
        {
            InitializeComponent();
            _dbService = new DatabaseService();

            // LoadCompanySettings never throws: on a database error it yields settings with a
            // default name, so the title and view model always get a value.
            var companySettings = LoadCompanySettings();
            MainViewModel viewModel = new MainViewModel();
            viewModel.CompanyName = companySettings.CompanyName;
            DataContext = viewModel;
            UpdateWindowTitle(companySettings.CompanyName);

            // The dashboard is shown first; RefreshDashboard later relies on the frame content
            // still being a DashboardView.
            MainFrame.Navigate(new DashboardView());

            LoadThemeSetting();
            // Must precede CheckForPendingUpdate, which reads _updateService. DataContext is
            // already set here, which the update check needs when it resumes after its await.
            InitializeUpdateService();
            LogApplicationVersion();
            // Runs synchronously right after the update check was started without awaiting, so it
            // inspects only an installer already on disk from an earlier run.
            CheckForPendingUpdate();

            Closed += MainWindow_Closed;
        }

        private CompanySettings LoadCompanySettings()
        {
            try
            {
                return _dbService.LoadCompanySettings();
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка загрузки настроек компании при старте", ex);
                return new CompanySettings { CompanyName = "Предприятие" };
            }
        }

        /// <summary>
        /// A failure here is logged and swallowed, leaving _updateService null and update features
        /// inactive without blocking startup.
        /// </summary>
        private void InitializeUpdateService()
        {
            try
            {
                _updateService = new UpdateService();
                // Handlers are attached before the check starts so no download event is missed;
                // MainWindow_Closed detaches the same three.
                _updateService.UpdateDownloadCompleted += OnUpdateDownloadCompleted;
                _updateService.UpdateErrorOccurred += OnUpdateErrorOccurred;
                _updateService.UpdateProgressChanged += OnUpdateProgressChanged;

                // Fire-and-forget: the method runs synchronously up to its first await, which sets
                // _isUpdateCheckPerformed before the constructor continues, and catches its own
                // exceptions.
                _ = CheckForUpdatesAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка инициализации обновлений", ex);
            }
        }

        private void LogApplicationVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Logger.Info($"Версия программы: {version}");
        }

        /// <summary>
        /// Compares the server version with the installed one and, when the server is newer, marks
        /// the update as available and starts a background download whose outcome arrives through
        /// the subscribed events.
        /// </summary>
        private async Task CheckForUpdatesAsync()
        {
            if (_updateService == null || _isUpdateCheckPerformed)
                return;

            try
            {
                _isUpdateCheckPerformed = true;
                var currentVersion = _updateService.GetCurrentVersion();
                var latestVersion = await _updateService.GetLatestVersionAsync();

                // A null server version is logged as unavailable and ends the check without
                // changing the status.
                Logger.Info($"Проверка обновлений: текущая {currentVersion}, на сервере {latestVersion ?? "недоступно"}");

                if (!string.IsNullOrEmpty(latestVersion))
                {
                    // The names are crossed here: `current` holds the server version and `newest`
                    // holds the installed one. The test below therefore flags an update only when
                    // the server version is strictly greater and no installer is downloaded yet.
                    var current = NormalizeVersion(latestVersion);
                    var newest = NormalizeVersion(currentVersion);

                    // An installer already on disk is left to CheckForPendingUpdate, which marks
                    // it ready rather than available.
                    if (current > newest && !_updateService.HasDownloadedUpdate())
                    {
                        // Marshals the view-model change to the UI thread whatever thread the
                        // await resumed on.
                        await Dispatcher.InvokeAsync(() =>
                        {
                            if (DataContext is MainViewModel vm)
                            {
                                vm.IsUpdateAvailable = true;
                                vm.StatusMessage = $"Доступна версия {latestVersion}";
                            }
                        });

                        // Not awaited; progress, completion and errors are reported through the
                        // UpdateService events instead.
                        _ = _updateService.DownloadUpdateInBackgroundAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка проверки обновлений", ex);
                // Clearing the flag lets a later call to this method run the check again.
                _isUpdateCheckPerformed = false;
            }
        }

        /// <summary>
        /// When an installer from an earlier run is already downloaded, switches the status to
        /// ready and schedules a one-time notice.
        /// </summary>
        private void CheckForPendingUpdate()
        {
            try
            {
                if (_updateService != null && _updateService.HasDownloadedUpdate())
                {
                    if (DataContext is MainViewModel vm)
                    {
                        vm.IsUpdateReady = true;
                        vm.IsUpdateAvailable = false;
                        vm.StatusMessage = "Обновление готово к установке!";
                    }

                    // The delay continuation runs on a thread-pool thread, so the message box is
                    // pushed back onto the UI thread with Dispatcher.Invoke; it appears about two
                    // seconds after the constructor returns.
                    Task.Delay(2000).ContinueWith(_ =>
                    {
                        Dispatcher.Invoke(() =>
                        {
                            MessageBox.Show(
                                "Обнаружено загруженное обновление.\n\nНажмите на красную иконку 🔴 в статусной строке для установки.",
                                "Обновление готово",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка проверки готового обновления", ex);
            }
        }

        private Version NormalizeVersion(string version)
        {
            if (Version.TryParse(version, out var result))
                return result;

            if (Version.TryParse(version + ".0", out result))
                return result;

            return new Version(0, 0, 0, 0);
        }

        /// <summary>
        /// Status-bar click handler. With a downloaded installer it offers installation; with an
        /// update still downloading it only informs; otherwise it does nothing.
        /// </summary>
        private void ShowUpdateNotification(object sender, RoutedEventArgs e)
        {
            if (_updateService == null) return;

            try
            {
                if (_updateService.HasDownloadedUpdate())
                {
                    var result = MessageBox.Show(
                        "Обновление программы загружено.\n\nУстановить сейчас?\nПриложение будет закрыто для установки.",
                        "Установка обновления",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.Yes);

                    if (result == MessageBoxResult.Yes)
                    {
                        // The application shuts down only when the installer actually started;
                        // otherwise the user is told to run the update file manually and the app
                        // keeps running.
                        if (_updateService.LaunchInstaller())
                        {
                            // Set before Shutdown so OnClosing does not ask a second time.
                            _isClosing = true;
                            Application.Current.Shutdown();
                        }
                        else
                        {
                            MessageBox.Show(
                                "Не удалось запустить установщик.\nПопробуйте запустить файл обновления вручную.",
                                "Ошибка",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }
                }
                else if (DataContext is MainViewModel vm && vm.IsUpdateAvailable)
                {
                    MessageBox.Show(
                        "Доступна новая версия программы.\n\nОбновление загружается в фоновом режиме.\nВы получите уведомление после завершения загрузки.",
                        "Обновление доступно",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка обработки уведомления об обновлении", ex);
                MessageBox.Show($"Ошибка при обновлении: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Raised by the update service after a background download; the body runs on the UI thread
        /// through Dispatcher.Invoke so it can touch the view model and show a dialog.
        /// </summary>
        private void OnUpdateDownloadCompleted(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (DataContext is MainViewModel vm)
                {
                    vm.IsUpdateReady = true;
                    // Ready and available are kept mutually exclusive, the same way
                    // CheckForPendingUpdate sets them.
                    vm.IsUpdateAvailable = false;
                    vm.StatusMessage = "Обновление готово к установке!";
                }

                MessageBox.Show(
                    "Обновление успешно загружено!\n\n" +
                    "Нажмите на красную иконку 🔴 в статусной строке для установки.",
                    "Обновление готово",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            });
        }

        /// <summary>
        /// Clears the available flag so the status-bar click no longer reports a download in
        /// progress after a failure.
        /// </summary>
        private void OnUpdateErrorOccurred(object? sender, string errorMessage)
        {
            Dispatcher.Invoke(() =>
            {
                if (DataContext is MainViewModel vm)
                {
                    vm.StatusMessage = "Ошибка обновления";
                    vm.IsUpdateAvailable = false;
                }
                Logger.Error($"Обновление: {errorMessage}");
            });
        }

        /// <summary>
        /// Copies each progress message into the status line; the last message stays until another
        /// status replaces it.
        /// </summary>
        private void OnUpdateProgressChanged(object? sender, UpdateProgressEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (DataContext is MainViewModel vm)
                {
                    vm.StatusMessage = e.Message;
                }
            });
        }

        /// <summary>
        /// Public entry point for renaming the company: a blank or whitespace name is replaced by
        /// the same default used when settings fail to load, then both the view model and the
        /// window title are updated.
        /// </summary>
        public void UpdateCompanyName(string companyName)
        {
            if (string.IsNullOrWhiteSpace(companyName))
                companyName = "Предприятие";

            MainViewModel? vm = DataContext as MainViewModel;

            if (vm != null)
            {
                vm.CompanyName = companyName;
            }

            UpdateWindowTitle(companyName);
        }

        private void UpdateWindowTitle(string companyName)
        {
            Title = $"InstrumentAI - {companyName}";
        }

        /// <summary>
        /// ShowDialog blocks until the settings window closes, so OnSettingsWindowClosed has
        /// already detached its handlers before the result is checked.
        /// </summary>
        private void OpenCompanySettings(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewModel = new CompanySettingsViewModel();
                _currentSettingsViewModel = viewModel;

                var settingsWindow = new CompanySettingsWindow(viewModel)
                {
                    Owner = this
                };

                settingsWindow.Closed += OnSettingsWindowClosed;
                // Lets a save refresh the dashboard while the dialog is still open; a dialog
                // result of true refreshes again and also updates the name and title.
                viewModel.SettingsSaved += OnCompanySettingsSaved;

                var result = settingsWindow.ShowDialog();

                if (result == true)
                {
                    UpdateCompanyName(viewModel.CompanyName);
                    RefreshDashboard();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка открытия настроек компании", ex);
                MessageBox.Show($"Ошибка открытия настроек: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnCompanySettingsSaved(object? sender, EventArgs e)
        {
            RefreshDashboard();
        }

        private void RefreshDashboard()
        {
            // Has no effect when another page is in the frame; that page is rebuilt on its next
            // navigation anyway.
            if (MainFrame.Content is DashboardView dashboardView)
            {
                dashboardView.RefreshDashboard();
            }
        }

        private void OnSettingsWindowClosed(object? sender, EventArgs e)
        {
            if (_currentSettingsViewModel != null)
            {
                _currentSettingsViewModel.SettingsSaved -= OnCompanySettingsSaved;
                _currentSettingsViewModel = null;
            }

            // Removing the Closed handler from the window releases its reference to this main
            // window.
            if (sender is Window window)
            {
                window.Closed -= OnSettingsWindowClosed;
            }
        }

        private void ToggleTheme_Click(object sender, RoutedEventArgs e)
        {
            // The current theme is read back from the merged resource dictionaries rather than
            // stored in a field.
            var currentIsDark = IsDarkTheme();
            var newIsDark = !currentIsDark;

            // Unlike startup, a manual toggle passes saveSetting: true.
            ThemeManager.ApplyTheme(newIsDark, saveSetting: true);
            UpdateThemeIcon(newIsDark);

            Logger.Info($"Тема переключена: {(newIsDark ? "тёмная" : "светлая")}");
        }

        /// <summary>
        /// The first merged dictionary whose source path contains either marker decides; with no
        /// match or an exception while enumerating, the light theme (false) is assumed.
        /// </summary>
        private bool IsDarkTheme()
        {
            try
            {
                foreach (var mergedDict in Application.Current.Resources.MergedDictionaries)
                {
                    if (mergedDict.Source?.OriginalString.Contains("DarkColors") == true)
                        return true;
                    if (mergedDict.Source?.OriginalString.Contains("LightColors") == true)
                        return false;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// The icon shows the theme a click would switch to: a sun in dark mode, a moon in light
        /// mode.
        /// </summary>
        private void UpdateThemeIcon(bool isDark)
        {
            ThemeToggleButton.Content = isDark ? "☀️" : "🌙";
            ThemeToggleButton.ToolTip = isDark ? "Переключить на светлую тему" : "Переключить на тёмную тему";
        }

        private void LoadThemeSetting()
        {
            // A stored preference wins; when AppSettings.IsDarkTheme is null the operating system
            // setting decides, and saveSetting: false is passed.
            var isDark = AppSettings.IsDarkTheme ?? ThemeManager.IsSystemDarkTheme();
            ThemeManager.ApplyTheme(isDark, saveSetting: false);
            UpdateThemeIcon(isDark);
        }

        /// <summary>
        /// Each navigation builds a fresh page instance, so a page's earlier state is not carried
        /// over.
        /// </summary>
        private void NavigateToDashboard(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(new DashboardView());
        }

        private void NavigateToEmployees(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(new EmployeesView());
        }

        private void NavigateToTools(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(new ToolsView());
        }

        private void NavigateToReports(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(new ReportsView());
        }

        private void NavigateToEquipment(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(new EquipmentView());
        }

        private void OpenHelpWindow(object sender, RoutedEventArgs e)
        {
            var helpWindow = new HelpWindow()
            {
                Owner = this
            };
            helpWindow.ShowDialog();
        }

        private void ShowDismissedEmployees(object sender, RoutedEventArgs e)
        {
            var dismissedWindow = new DismissedEmployeesWindow()
            {
                Owner = this
            };
            dismissedWindow.ShowDialog();
        }

        private void ShowScrappedTools(object sender, RoutedEventArgs e)
        {
            var scrappedWindow = new ScrappedToolsWindow()
            {
                Owner = this
            };
            scrappedWindow.ShowDialog();
        }

        private void OpenAboutWindow(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new AboutWindow()
            {
                Owner = this
            };
            aboutWindow.ShowDialog();
        }

        private void OpenImportExportWindow(object sender, RoutedEventArgs e)
        {
            var importExportWindow = new ImportExportWindow()
            {
                Owner = this
            };
            importExportWindow.ShowDialog();
        }

        private void OpenScannerSettings(object sender, RoutedEventArgs e)
        {
            var scannerWindow = new ScannerSettingsWindow()
            {
                Owner = this
            };
            scannerWindow.ShowDialog();
        }

        private void CreateBackup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CreateBackup signals failure with null rather than an exception, so both paths
                // need handling; the exception branch covers anything else it throws.
                var backupPath = BackupService.CreateBackup("manual");
                if (backupPath != null)
                {
                    Logger.Info($"Резервная копия создана вручную: {backupPath}");
                    MessageBox.Show($"Резервная копия создана:\n{backupPath}", "Успех",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show($"Не удалось создать резервную копию.\nПодробности — в логе: {Logger.LogDirectory}", "Ошибка",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка создания резервной копии из меню", ex);
                MessageBox.Show($"Ошибка: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenBackupsFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CreateDirectory does nothing when the folder exists, and it keeps the shell from
                // failing on a missing path.
                Directory.CreateDirectory(BackupService.BackupDirectory);
                // UseShellExecute must be true for a directory path to open in the shell's file
                // browser instead of being started as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = BackupService.BackupDirectory,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка открытия папки резервных копий", ex);
                MessageBox.Show($"Не удалось открыть папку: {ex.Message}", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExitApplication(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Вы действительно хотите выйти из программы?",
                "Подтверждение выхода", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Marks the shutdown as intended so OnClosing skips its install prompt.
                _isClosing = true;
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Offers to install a downloaded update when the window closes by any route other than a
        /// flagged shutdown. The close is never cancelled, so answering No, or a failed installer
        /// launch, still closes the window.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base call raises the Closing event first.
            base.OnClosing(e);
            try
            {
                if (_updateService != null && _updateService.HasDownloadedUpdate())
                {
                    if (!_isClosing)
                    {
                        var result = MessageBox.Show(
                            "Обновление программы загружено. Установить сейчас?",
                            "Обновление",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);

                        if (result == MessageBoxResult.Yes)
                        {
                            var launched = _updateService.LaunchInstaller();
                            if (launched)
                            {
                                _isClosing = true;
                                Application.Current.Shutdown();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка в OnClosing", ex);
            }
        }

        /// <summary>
        /// Runs once after the window has closed: the update service's cleanup is called while it
        /// is still undisposed, then the event handlers are detached before Dispose.
        /// </summary>
        private void MainWindow_Closed(object? sender, EventArgs e)
        {
            try
            {
                _updateService?.CleanupUpdateFiles();

                if (_updateService != null)
                {
                    _updateService.UpdateDownloadCompleted -= OnUpdateDownloadCompleted;
                    _updateService.UpdateErrorOccurred -= OnUpdateErrorOccurred;
                    _updateService.UpdateProgressChanged -= OnUpdateProgressChanged;
                    _updateService.Dispose();
                }

                // Unsubscribing itself drops the window's reference to this handler.
                Closed -= MainWindow_Closed;
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка в MainWindow_Closed", ex);
            }
        }
    }
}

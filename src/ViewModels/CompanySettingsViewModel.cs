using System;
using System.Windows.Input;
using InstrumentAI.Data;
using InstrumentAI.Models;

namespace InstrumentAI.ViewModels
{
    /// <summary>
    /// Реквизиты предприятия. Сохранение требует полей, которые в схеме NOT NULL; после
    /// сохранения поднимает SettingsSaved и закрывает окно с результатом true.
    /// </summary>
    public class CompanySettingsViewModel : BaseViewModel
    {
        private readonly DatabaseService _dbService = new();
        private string _companyName = string.Empty;
        private string _companyAddress = string.Empty;
        private string _directorName = string.Empty;
        private string _directorPhone = string.Empty;
        private string _masterName = string.Empty;
        private string _masterPhone = string.Empty;
        private string _storekeeperName = string.Empty;

        public CompanySettingsViewModel()
        {
            SaveCommand = new RelayCommand(Save);
            CancelCommand = new RelayCommand(() => CloseAction?.Invoke(false));

            try
            {
                var settings = _dbService.LoadCompanySettings();
                CompanyName = settings.CompanyName;
                CompanyAddress = settings.CompanyAddress;
                DirectorName = settings.DirectorName;
                DirectorPhone = settings.DirectorPhone;
                MasterName = settings.MasterName;
                MasterPhone = settings.MasterPhone;
                StorekeeperName = settings.StorekeeperName;
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка загрузки настроек: {ex.Message}");
            }
        }

        public event EventHandler? SettingsSaved;

        /// <summary>Закрывает окно с данным результатом (его задаёт окно настроек).</summary>
        public Action<bool>? CloseAction { get; set; }

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        public string CompanyName { get => _companyName; set => SetProperty(ref _companyName, value); }
        public string CompanyAddress { get => _companyAddress; set => SetProperty(ref _companyAddress, value); }
        public string DirectorName { get => _directorName; set => SetProperty(ref _directorName, value); }
        public string DirectorPhone { get => _directorPhone; set => SetProperty(ref _directorPhone, value); }
        public string MasterName { get => _masterName; set => SetProperty(ref _masterName, value); }
        public string MasterPhone { get => _masterPhone; set => SetProperty(ref _masterPhone, value); }
        public string StorekeeperName { get => _storekeeperName; set => SetProperty(ref _storekeeperName, value); }

        private void Save()
        {
            if (string.IsNullOrWhiteSpace(CompanyName) || string.IsNullOrWhiteSpace(CompanyAddress) ||
                string.IsNullOrWhiteSpace(DirectorName) || string.IsNullOrWhiteSpace(DirectorPhone))
            {
                ShowWarning("Заполните название, адрес, ФИО и телефон директора!");
                return;
            }

            try
            {
                _dbService.SaveCompanySettings(new CompanySettings
                {
                    CompanyName = CompanyName.Trim(),
                    CompanyAddress = CompanyAddress.Trim(),
                    DirectorName = DirectorName.Trim(),
                    DirectorPhone = DirectorPhone.Trim(),
                    MasterName = MasterName.Trim(),
                    MasterPhone = MasterPhone.Trim(),
                    StorekeeperName = StorekeeperName.Trim()
                });
                CompanyName = CompanyName.Trim();
                SettingsSaved?.Invoke(this, EventArgs.Empty);
                CloseAction?.Invoke(true);
            }
            catch (Exception ex)
            {
                ShowError($"Ошибка сохранения настроек: {ex.Message}");
            }
        }
    }
}

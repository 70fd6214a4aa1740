namespace InstrumentAI.ViewModels
{
    /// <summary>DataContext of the main window: company name, status line, update icons.</summary>
    public class MainViewModel : BaseViewModel
    {
        private string _companyName = string.Empty;
        private string _statusMessage = "Готово";
        private bool _isUpdateAvailable;
        private bool _isUpdateReady;

        public string CompanyName
        {
            get => _companyName;
            set => SetProperty(ref _companyName, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            set => SetProperty(ref _isUpdateAvailable, value);
        }

        public bool IsUpdateReady
        {
            get => _isUpdateReady;
            set => SetProperty(ref _isUpdateReady, value);
        }
    }
}

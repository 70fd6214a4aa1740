using System.IO.Ports;
using System.Windows;
using InstrumentAI.Services;

namespace InstrumentAI.Views
{
    /// <summary>Порт и скорость сканера (AppSettings); действуют со следующего открытия страницы инструментов или карточки.</summary>
    public partial class ScannerSettingsWindow : Window
    {
        public ScannerSettingsWindow()
        {
            InitializeComponent();
            PortBox.ItemsSource = SerialPort.GetPortNames();
            PortBox.Text = AppSettings.ScannerPortName;
            BaudBox.Text = AppSettings.ScannerBaudRate.ToString();
        }

        private bool ReadInput(out string port, out int baud)
        {
            port = PortBox.Text.Trim();
            if (string.IsNullOrEmpty(port) || !int.TryParse(BaudBox.Text.Trim(), out baud) || baud <= 0)
            {
                baud = 0;
                MessageBox.Show("Укажите порт и скорость (целое число бод)!", "Внимание",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (!ReadInput(out var port, out var baud)) return;
            AppSettings.ScannerPortName = port;
            AppSettings.ScannerBaudRate = baud;
            Logger.Info($"Настройки сканера сохранены: {port}, {baud} бод");
            DialogResult = true;
        }
    }
}

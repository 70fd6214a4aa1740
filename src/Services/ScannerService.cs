using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentAI.Services
{
    /// <summary>
    /// Сканер QR/штрихкодов на последовательном порту (один общий экземпляр). Собирает символы до
    /// конца строки, который присылает сканер, и поднимает DataReceived один раз на код — в том
    /// SynchronizationContext, который был текущим при ConnectAsync (в программе это UI-поток).
    /// </summary>
    public sealed class ScannerService
    {
        public static ScannerService Instance { get; } = new ScannerService();

        private readonly object _lock = new();
        private readonly StringBuilder _buffer = new();
        private SerialPort? _port;
        private SynchronizationContext? _context;

        private ScannerService()
        {
        }

        public event EventHandler<string>? DataReceived;

        public string PortName { get; private set; } = string.Empty;

        /// <summary>
        /// Открывает порт (по умолчанию — из настроек). Открытый тот же порт не переоткрывается,
        /// другой порт закрывается. Если порт не открыть — исключение с понятным текстом.
        /// </summary>
        public Task ConnectAsync(string? portName = null, int? baudRate = null)
        {
            var name = portName ?? AppSettings.ScannerPortName;
            var baud = baudRate ?? AppSettings.ScannerBaudRate;
            _context = SynchronizationContext.Current;

            return Task.Run(() =>
            {
                lock (_lock)
                {
                    if (_port != null && _port.IsOpen && _port.PortName == name && _port.BaudRate == baud)
                        return;

                    ClosePort();
                    // Коды с кириллицей (QRCoder пишет их в UTF-8) приходят байтами UTF-8.
                    var port = new SerialPort(name, baud) { Encoding = Encoding.UTF8 };
                    port.DataReceived += OnPortDataReceived;
                    try
                    {
                        port.Open();
                    }
                    catch (Exception ex)
                    {
                        port.DataReceived -= OnPortDataReceived;
                        port.Dispose();
                        Logger.Error($"Сканер: не удалось открыть порт {name}", ex);
                        throw new InvalidOperationException($"не удалось открыть порт {name} ({ex.Message})", ex);
                    }
                    _port = port;
                    PortName = name;
                    Logger.Info($"Сканер подключён: {name}, {baud} бод");
                }
            });
        }

        /// <summary>Закрывает порт, когда на DataReceived не осталось подписчиков (экземпляр общий).</summary>
        public void Disconnect()
        {
            lock (_lock)
            {
                if (DataReceived == null) ClosePort();
            }
        }

        private void ClosePort()
        {
            if (_port == null) return;
            _port.DataReceived -= OnPortDataReceived;
            try { _port.Close(); } catch (Exception ex) { Logger.Error("Сканер: ошибка закрытия порта", ex); }
            _port.Dispose();
            _port = null;
            _buffer.Clear();
        }

        private void OnPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string chunk;
            try { chunk = ((SerialPort)sender).ReadExisting(); }
            catch (Exception ex) { Logger.Error("Сканер: ошибка чтения порта", ex); return; }

            lock (_lock)
            {
                foreach (var c in chunk)
                {
                    if (c != '\r' && c != '\n')
                    {
                        _buffer.Append(c);
                        continue;
                    }
                    // CR, LF и CRLF завершают код; пустые строки между ними пропускаются.
                    if (_buffer.Length == 0) continue;
                    Raise(_buffer.ToString());
                    _buffer.Clear();
                }
            }
        }

        private void Raise(string code)
        {
            var context = _context;
            if (context != null)
                context.Post(_ => DataReceived?.Invoke(this, code), null);
            else
                DataReceived?.Invoke(this, code);
        }
    }
}

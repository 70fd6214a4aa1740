using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentAI.Services
{
    public class UpdateProgressEventArgs : EventArgs
    {
        public UpdateProgressEventArgs(string message) => Message = message;

        public string Message { get; }
    }

    /// <summary>
    /// Обновления: сервер (адрес — AppSettings.UpdateServerUrl или аргумент конструктора) отдаёт
    /// файл версии и установщик под постоянными именами. Установщик скачивается в папку во
    /// временном каталоге; готовый файл носит в имени свою версию, недокачанный — расширение .part.
    /// </summary>
    public class UpdateService : IDisposable
    {
        private const string VersionFileName = "version.txt";
        private const string InstallerFileName = "InstrumentAI_Setup.exe";
        private const string InstallerPrefix = "InstrumentAI_Setup_";

        private readonly string? _serverUrl;
        private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMinutes(10) };
        private readonly CancellationTokenSource _cts = new();

        public UpdateService(string? serverUrl = null)
        {
            _serverUrl = (serverUrl ?? AppSettings.UpdateServerUrl)?.TrimEnd('/');
        }

        public event EventHandler? UpdateDownloadCompleted;
        public event EventHandler<string>? UpdateErrorOccurred;
        public event EventHandler<UpdateProgressEventArgs>? UpdateProgressChanged;

        private static string UpdateDirectory => Path.Combine(Path.GetTempPath(), "InstrumentAI", "updates");

        public string GetCurrentVersion()
            => Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "0.0.0.0";

        /// <summary>Версия на сервере или null, если адрес не задан или сервер недоступен.</summary>
        public async Task<string?> GetLatestVersionAsync()
        {
            if (string.IsNullOrEmpty(_serverUrl)) return null;
            try
            {
                using var request = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
                request.CancelAfter(TimeSpan.FromSeconds(15));
                var text = await _http.GetStringAsync($"{_serverUrl}/{VersionFileName}", request.Token);
                var version = text.Trim();
                return Version.TryParse(version, out _) ? version : null;
            }
            catch (Exception ex)
            {
                Logger.Error("Обновления: сервер недоступен", ex);
                return null;
            }
        }

        /// <summary>
        /// Скачивает установщик последней версии, сообщая о ходе загрузки; по окончании —
        /// UpdateDownloadCompleted, при ошибке — UpdateErrorOccurred. Исключений не бросает.
        /// </summary>
        public async Task DownloadUpdateInBackgroundAsync()
        {
            try
            {
                var latest = await GetLatestVersionAsync();
                if (latest == null)
                {
                    UpdateErrorOccurred?.Invoke(this, "Сервер обновлений недоступен");
                    return;
                }

                Directory.CreateDirectory(UpdateDirectory);
                var target = Path.Combine(UpdateDirectory, $"{InstallerPrefix}{latest}.exe");
                var part = target + ".part";

                using (var response = await _http.GetAsync($"{_serverUrl}/{InstallerFileName}",
                           HttpCompletionOption.ResponseHeadersRead, _cts.Token))
                {
                    response.EnsureSuccessStatusCode();
                    var total = response.Content.Headers.ContentLength;
                    await using var input = await response.Content.ReadAsStreamAsync(_cts.Token);
                    await using var output = File.Create(part);
                    var buffer = new byte[81920];
                    long done = 0;
                    int lastPercent = -1, read;
                    while ((read = await input.ReadAsync(buffer, _cts.Token)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read), _cts.Token);
                        done += read;
                        int percent = total > 0 ? (int)(done * 100 / total.Value) : -1;
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            UpdateProgressChanged?.Invoke(this, new UpdateProgressEventArgs(percent >= 0
                                ? $"Загрузка обновления {latest}: {percent}%"
                                : $"Загрузка обновления {latest}: {done / 1024} КБ"));
                        }
                    }
                }

                File.Move(part, target, overwrite: true);
                Logger.Info($"Обновление {latest} загружено: {target}");
                UpdateDownloadCompleted?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка загрузки обновления", ex);
                UpdateErrorOccurred?.Invoke(this, ex.Message);
            }
        }

        /// <summary>Загруженный установщик новее текущей версии программы, или null.</summary>
        private string? FindNewerInstaller()
        {
            if (!Directory.Exists(UpdateDirectory)) return null;
            var current = Version.Parse(GetCurrentVersion());
            return Directory.GetFiles(UpdateDirectory, InstallerPrefix + "*.exe")
                .Select(f => (Path: f, Version: InstallerVersion(f)))
                .Where(x => x.Version != null && x.Version > current)
                .OrderByDescending(x => x.Version)
                .Select(x => x.Path)
                .FirstOrDefault();
        }

        private static Version? InstallerVersion(string path)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            return Version.TryParse(name.Substring(InstallerPrefix.Length), out var v) ? v : null;
        }

        public bool HasDownloadedUpdate()
        {
            try { return FindNewerInstaller() != null; }
            catch (Exception ex)
            {
                Logger.Error("Обновления: ошибка поиска загруженного установщика", ex);
                return false;
            }
        }

        public bool LaunchInstaller()
        {
            try
            {
                var installer = FindNewerInstaller();
                if (installer == null) return false;
                Process.Start(new ProcessStartInfo { FileName = installer, UseShellExecute = true });
                Logger.Info("Запущен установщик обновления: " + installer);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка запуска установщика", ex);
                return false;
            }
        }

        /// <summary>Удаляет недокачанные файлы и установщики не новее текущей версии. Не бросает.</summary>
        public void CleanupUpdateFiles()
        {
            try
            {
                if (!Directory.Exists(UpdateDirectory)) return;
                var current = Version.Parse(GetCurrentVersion());
                foreach (var file in Directory.GetFiles(UpdateDirectory))
                {
                    bool stale = file.EndsWith(".part", StringComparison.OrdinalIgnoreCase)
                        || (Path.GetFileName(file).StartsWith(InstallerPrefix, StringComparison.OrdinalIgnoreCase)
                            && !(InstallerVersion(file) > current));
                    if (!stale) continue;
                    try { File.Delete(file); }
                    catch (Exception ex) { Logger.Error("Обновления: не удалось удалить " + file, ex); }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка очистки файлов обновления", ex);
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
            _cts.Dispose();
            _http.Dispose();
        }
    }
}

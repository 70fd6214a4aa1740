using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace InstrumentAI.Services
{
    /// <summary>
    /// Резервное копирование: создание копии базы по требованию и автоматическое при старте.
    /// Хранит не больше 5 последних копий — старые удаляются автоматически.
    /// </summary>
    public static class BackupService
    {
        private const int KeepBackups = 5;

        /// <summary>
        /// The database and its copies sit side by side under the user's roaming AppData folder.
        /// </summary>
        private static string DbPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "InstrumentAI", "company.db");

        public static string BackupDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "InstrumentAI", "backups");

        /// <summary>
        /// Создаёт копию базы c временной меткой в имени файла.
        /// Возвращает путь к созданному файлу или null при ошибке.
        /// </summary>
        public static string? CreateBackup(string prefix = "manual")
        {
            try
            {
                if (!File.Exists(DbPath))
                {
                    Logger.Error("Резервная копия не создана: файл БД не найден", null);
                    return null;
                }
                Directory.CreateDirectory(BackupDirectory);
                // Second-level timestamps keep names unique except for two copies in the same
                // second; the backup then overwrites the earlier one. Example:
                // company_manual_2024-03-05_14-07-09.db.
                string name = $"company_{prefix}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.db";
                string dest = Path.Combine(BackupDirectory, name);
                // The database runs in WAL mode, so recent changes may still sit in company.db-wal.
                // SQLite's online backup copies the database as readers see it, WAL included.
                using (var source = new SqliteConnection($"Data Source={DbPath}"))
                using (var target = new SqliteConnection($"Data Source={dest};Pooling=False"))
                {
                    source.Open();
                    target.Open();
                    source.BackupDatabase(target);
                }
                Logger.Info("Создана резервная копия: " + dest);
                // Cleanup runs after each new copy, so the new file already counts toward the
                // limit of five.
                CleanOldBackups();
                return dest;
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка создания резервной копии", ex);
                return null;
            }
        }

        /// <summary>
        /// Автокопия при старте — только одна в день (чтобы не плодить файлы при каждом запуске).
        /// </summary>
        public static void AutoBackupAtStartup()
        {
            try
            {
                if (!File.Exists(DbPath)) return;
                Directory.CreateDirectory(BackupDirectory);

                // This prefix matches every auto copy made today regardless of its time part, e.g.
                // company_auto_2024-03-05_08-00-00.db.
                string today = $"company_auto_{DateTime.Now:yyyy-MM-dd}";
                // Only the file name is checked, so a manual copy made today does not stop the
                // daily auto copy.
                bool alreadyToday = Directory.GetFiles(BackupDirectory, today + "*.db").Length > 0;
                if (alreadyToday) return; // сегодня уже делали

                CreateBackup("auto");
            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка автокопии при старте", ex);
            }
        }

        /// <summary>Удаляет старые копии, оставляя только последние KeepBackups.</summary>
        private static void CleanOldBackups()
        {
            try
            {
                // Manual and auto copies share one pool, newest by write time first; everything
                // from the sixth file on is deleted.
                var files = Directory.GetFiles(BackupDirectory, "company_*.db")
                    .OrderByDescending(File.GetLastWriteTime)
                    .ToList();
                for (int i = KeepBackups; i < files.Count; i++)
                    File.Delete(files[i]);
            }
            catch (Exception ex)
            {
                // A failed delete is logged only; the new copy still counts as created.
                Logger.Error("Ошибка очистки старых копий", ex);
            }
        }
    }
}

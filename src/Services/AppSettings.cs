using System;
using Microsoft.Win32;

namespace InstrumentAI.Services
{
    /// <summary>
    /// Хранит настройки приложения в реестре Windows (HKCU). 
    /// Так не нужно создавать отдельные файлы конфигурации.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Every setting lives under this one per-user key, so each user keeps separate values and
        /// no admin rights are needed.
        /// </summary>
        private const string RegPath = @"Software\InstrumentAI\Settings";

        /// <summary>
        /// Тёмная тема: true = тёмная, false = светлая, null = настройка ещё не выбрана.
        /// </summary>
        public static bool? IsDarkTheme
        {
            get
            {
                try
                {
                    using var key = Registry.CurrentUser.OpenSubKey(RegPath);
                    object? val = key?.GetValue("IsDarkTheme");
                    // Only a DWORD value counts; a value of another type or a missing value reads
                    // as null, meaning no theme chosen yet.
                    if (val is int i) return i != 0;
                    return null; // значение не задано
                }
                catch { return null; }
            }
            set
            {
                try
                {
                    using var key = Registry.CurrentUser.CreateSubKey(RegPath);
                    // A null assignment is stored as 0, so afterwards it reads back as light, not
                    // as unset.
                    key?.SetValue("IsDarkTheme", value == true ? 1 : 0, RegistryValueKind.DWord);
                }
                catch { }
            }
        }

        // ===== Настройки COM-порта сканера =====

        /// <summary>
        /// Имя COM-порта сканера (например "COM3"). По умолчанию COM3.
        /// </summary>
        public static string ScannerPortName
        {
            get
            {
                try
                {
                    using var key = Registry.CurrentUser.OpenSubKey(RegPath);
                    var v = key?.GetValue("ScannerPort") as string;
                    // A missing key, a missing value or a non-string value all fall back to COM3.
                    return v ?? "COM3";
                }
                catch { return "COM3"; }
            }
            set
            {
                try
                {
                    using var key = Registry.CurrentUser.CreateSubKey(RegPath);
                    // The name is stored as given, with no check that such a port exists.
                    key?.SetValue("ScannerPort", value, RegistryValueKind.String);
                }
                catch { }
            }
        }

        /// <summary>
        /// Скорость порта сканера (бод). По умолчанию 9600.
        /// </summary>
        public static int ScannerBaudRate
        {
            get
            {
                try
                {
                    using var key = Registry.CurrentUser.OpenSubKey(RegPath);
                    object? val = key?.GetValue("ScannerBaud");
                    // Zero, negative or non-DWORD values are ignored, so the port always gets a
                    // positive speed.
                    if (val is int i && i > 0) return i;
                    return 9600;
                }
                catch { return 9600; }
            }
            set
            {
                try
                {
                    using var key = Registry.CurrentUser.CreateSubKey(RegPath);
                    key?.SetValue("ScannerBaud", value, RegistryValueKind.DWord);
                }
                catch { }
            }
        }

        // ===== Сервер обновлений =====

        /// <summary>
        /// Адрес сервера обновлений (например "http://updates.local:8000"). По умолчанию не задан:
        /// тогда обновления не проверяются. Задаётся в реестре (см. README).
        /// </summary>
        public static string? UpdateServerUrl
        {
            get
            {
                try
                {
                    using var key = Registry.CurrentUser.OpenSubKey(RegPath);
                    var v = key?.GetValue("UpdateServerUrl") as string;
                    return string.IsNullOrWhiteSpace(v) ? null : v;
                }
                catch { return null; }
            }
        }
    }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace InstrumentAI.Tests
{
    /// <summary>
    /// Points the user's AppData (on Linux: $XDG_CONFIG_HOME) and the temp path at a fresh folder before
    /// any test touches the database, the logs, the backups or the update downloads.
    /// </summary>
    internal static class TestEnvironment
    {
        public static string AppDataRoot { get; private set; } = string.Empty;

        [ModuleInitializer]
        internal static void Init()
        {
            AppDataRoot = Path.Combine(Path.GetTempPath(), "instrumentai-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(AppDataRoot);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppDataRoot);
            // Update downloads go under the temp path.
            Environment.SetEnvironmentVariable("TMPDIR", AppDataRoot);
        }
    }
}

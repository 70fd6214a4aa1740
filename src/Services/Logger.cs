/*
 * Appends timestamped, level-tagged lines to a daily text file under the user's application data
 * folder, adding the exception type, message and stack trace when one is given. Info and Error
 * both go through Write, which holds one shared lock so that concurrent callers' entries do not
 * interleave. Errors while creating the folder or writing are swallowed.
 */
using System;
using System.IO;
using System.Text;

namespace InstrumentAI.Services
{
    // Простой файловый логгер: %AppData%\InstrumentAI\logs\yyyy-MM-dd.log
    public static class Logger
    {
        private static readonly object Lock = new();

        public static string LogDirectory { get; }

        static Logger()
        {
            LogDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "InstrumentAI", "logs");
            // If creation fails, each later Write fails inside its own catch and the message is
            // dropped.
            try { Directory.CreateDirectory(LogDirectory); } catch { }
        }

        public static void Info(string message) => Write("INFO ", message, null);

        public static void Error(string message, Exception ex = null)
            => Write("ERROR", message, ex);

        private static void Write(string level, string message, Exception ex)
        {
            try
            {
                lock (Lock)
                {
                    // The file name is computed per call from the local date, so logging rolls
                    // over to a new file at local midnight.
                    var file = Path.Combine(LogDirectory, $"{DateTime.Now:yyyy-MM-dd}.log");
                    var sb = new StringBuilder();
                    // Produces lines such as "14:03:07.125 [INFO ] started", where "INFO " is
                    // padded to the width of "ERROR" so columns align.
                    sb.Append(DateTime.Now.ToString("HH:mm:ss.fff")).Append(" [")
                      .Append(level).Append("] ").AppendLine(message);
                    if (ex != null)
                    {
                        sb.Append("    Exception: ").Append(ex.GetType().Name)
                          .Append(": ").AppendLine(ex.Message);
                        sb.Append("    Stack: ").AppendLine(ex.StackTrace);
                    }
                    File.AppendAllText(file, sb.ToString());
                }
            }
            catch { /* логгер никогда не должен ронять приложение */ }
        }
    }
}

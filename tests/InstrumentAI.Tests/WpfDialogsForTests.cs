// Test-only replacement for the WPF members that ExcelService calls (the two file dialogs and
// MessageBox), which a net8.0 test build doesn't have. A dialog "chooses" the file that the test
// names in FileDialog.NextFileName; MessageBox keeps the last text shown for the test to read.
namespace Microsoft.Win32
{
    public abstract class FileDialog
    {
        public static string NextFileName { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;
        public string Filter { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;

        public bool? ShowDialog()
        {
            FileName = NextFileName;
            return true;
        }
    }

    public class SaveFileDialog : FileDialog { }

    public class OpenFileDialog : FileDialog { }
}

namespace System.Windows
{
    public enum MessageBoxButton { OK, YesNo }

    public enum MessageBoxImage { Error, Warning, Information }

    public enum MessageBoxResult { None, Yes, No }

    public static class MessageBox
    {
        public static string LastText { get; private set; } = string.Empty;

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            LastText = text;
            return MessageBoxResult.No;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InstrumentAI.Views
{
    /// <summary>Печать элемента окна, как он показан на экране, через стандартный диалог печати.</summary>
    internal static class PrintHelper
    {
        public static void Print(Visual visual, string description)
        {
            try
            {
                var pd = new PrintDialog();
                // ShowDialog returns bool?, so both Cancel and null skip printing.
                if (pd.ShowDialog() != true) return;
                pd.PrintVisual(visual, description);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка печати: {ex.Message}", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

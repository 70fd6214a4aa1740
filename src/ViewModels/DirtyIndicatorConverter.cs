/*
 * Turns a bool flag into a status text for display: true gives the unsaved-changes message, false
 * the saved message, and null or any non-bool value an empty string; converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace InstrumentAI.ViewModels
{
    public class DirtyIndicatorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is not bool isDirty)
                return string.Empty;

            return isDirty ? "🔴 Есть несохраненные изменения" : "✅ Данные сохранены";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

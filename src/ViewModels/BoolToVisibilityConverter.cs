/*
 * Converts a bool binding value to Visibility for one-way WPF bindings: true shows and false
 * collapses, and a parameter whose text is exactly "invert" swaps the two.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace InstrumentAI.ViewModels
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                if (parameter?.ToString() == "invert")
                    return boolValue ? Visibility.Collapsed : Visibility.Visible;

                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }
            // Null and any non-bool value land here, so an unset source hides the element.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * One-way binding converter whose test catches only null and empty strings, so whitespace, zero,
 * false and empty collections all show as Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralsalio.Controls
{
    /// <summary>
    /// Visible for a value, Collapsed for null (an empty string counts as null).
    /// </summary>
    [ValueConversion(typeof(object), typeof(Visibility))]
    public class IsNotNullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value is string && string.IsNullOrEmpty((string)value)))
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must stay one-way.
            throw new NotSupportedException();
        }
    }
}

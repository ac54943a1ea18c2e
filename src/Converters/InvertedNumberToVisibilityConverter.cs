/*
 * Shows an element only when the bound value is an int, float, long or double that is exactly
 * zero. Any other value collapses it, including null or a zero of another numeric type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lantatro.App.Converters
{
    public class InvertedNumberToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case int number when number == 0:
                case float fNumber when 0F == fNumber:
                case long lNumber when 0L == lNumber:
                case double dNumber when 0D == dNumber:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back-conversion yields a boxed int: 0 for Visible, and 1 for Collapsed, Hidden or a
            // non-Visibility value.
            if (!(value is Visibility visibility)) return 1;

            switch (visibility)
            {
                case Visibility.Visible:
                    return 0;
                case Visibility.Collapsed:
                case Visibility.Hidden:
                default:
                    return 1;
            }
        }
    }
}

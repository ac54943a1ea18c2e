/*
 * The reverse of the inverted converter: an exact zero of type int, float, long or double
 * collapses the element. Any other value leaves it visible, even null or a decimal zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lantatro.App.Converters
{
    public class NumberToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case int number when number == 0:
                case float fNumber when 0F == fNumber:
                case long lNumber when 0L == lNumber:
                case double dNumber when 0D == dNumber:
                    return Visibility.Collapsed;
                default:
                    return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Back-conversion yields a boxed int: 1 for Visible, and 0 for Collapsed, Hidden or a
            // non-Visibility value.
            if (!(value is Visibility visibility)) return 0;

            switch (visibility)
            {
                case Visibility.Visible:
                    return 1;
                case Visibility.Collapsed:
                case Visibility.Hidden:
                default:
                    return 0;
            }
        }
    }
}

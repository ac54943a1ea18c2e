/*
 * Checks a radio button when the bound enum equals the value named by the parameter, and sets
 * that value back when the button is checked.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lantatro.App.Converters
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum && string.Equals(value.ToString(), parameter as string, StringComparison.Ordinal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}

/*
 * Colours a role name, matching it without regard to case by upper-casing it first, so "admin" and
 * "Admin" both hit ADMIN.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Brushes = System.Windows.Media.Brushes;

namespace Lantatro.App.Converters
{
    public class RoleToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string role)
                switch (role.ToUpper())
                {
                    case "ADMIN":
                        return Brushes.OrangeRed;
                    case "CUSTOMER":
                        return Brushes.DodgerBlue;
                    case "DEVELOP":
                        return Brushes.MediumPurple;
                    case "TESTER":
                        return Brushes.Orange;
                    // 客户定制
                    case "CUSTOM":
                        return Brushes.ForestGreen;
                    // Unknown roles share the orange-red used for ADMIN, and so does input that is
                    // not a string.
                    default: return Brushes.OrangeRed;
                }

            return Brushes.OrangeRed;
        }

        /// <summary>
        /// Back-conversion ignores its input and always returns an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}

/*
 * Maps a proxy status to a fixed WPF brush for display.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lantatro.App.Models;
using Brushes = System.Windows.Media.Brushes;

namespace Lantatro.App.Converters
{
    public class ProxyStatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // New, Online and Offline each get their own colour. Other, any unlisted enum value
            // and any input that is not a ProxyStatus all share orange.
            if (value is ProxyStatus status)
                switch (status)
                {
                    case ProxyStatus.New:
                        return Brushes.DarkSalmon;
                    case ProxyStatus.Online:
                        return Brushes.Green;
                    case ProxyStatus.Offline:
                        return Brushes.OrangeRed;
                    case ProxyStatus.Other:
                        return Brushes.Orange;
                    default: return Brushes.Orange;
                }

            return Brushes.Orange;
        }

        /// <summary>
        /// Back-conversion ignores its input and always yields Other.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ProxyStatus.Other;
        }
    }
}

/*
 * Picks a brush for a latency value in fixed bands of 100, running from green to red.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Lantatro.App.Converters
{
    public class PingToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int is banded; null or any other type falls through to the slowest
            // colour.
            if (value is int code)
                switch (code)
                {
                    // Cases are tried from top to bottom and each bound is exclusive. For example,
                    // 150 fails the first case and stops at the second. Negative values land in
                    // the first band, and 400 or more falls to the default.
                    case var _ when code < 100:
                        // 极快，≤100ms；
                        return new BrushConverter().ConvertFrom("#00C520");
                    case var _ when code < 200:
                        // 良好，>100ms，≤200ms；
                        return new BrushConverter().ConvertFrom("#C5B700");
                    case var _ when code < 300:
                        // 可用，>200ms，≤300ms；
                        return new BrushConverter().ConvertFrom("#FF9A28");
                    case var _ when code < 400:
                        // 缓慢，>300ms，≤400ms；
                        return new BrushConverter().ConvertFrom("#F56C6C");
                    default:
                        // 极慢，>400ms.
                        return new BrushConverter().ConvertFrom("#FF3E5E");
                }

            return new BrushConverter().ConvertFrom("#FF3E5E");
        }

        /// <summary>
        /// Back-conversion ignores its input and always returns 0.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}

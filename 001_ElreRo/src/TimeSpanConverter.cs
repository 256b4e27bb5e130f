using System;
using System.Globalization;
using System.Windows.Data;

namespace ElreRo
{
    /// <summary>
    /// Shows a duration as hours:minutes:seconds. It sits in ElreRo, not ValueConverters, so the
    /// name wins over System.ComponentModel.TimeSpanConverter in files that use both namespaces.
    /// </summary>
    public class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var span = (TimeSpan)value;
            return $"{(int)span.TotalHours:00}:{span.Minutes:00}:{span.Seconds:00}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using System.Windows.Data;
using ElreRo.Common.Extensions;

namespace ElreRo.ValueConverters
{
    /// <summary>
    /// Shows a count in short form, for example 1234 as "1.2K".
    /// </summary>
    public class CountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToInt64(value).ConvertCount();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

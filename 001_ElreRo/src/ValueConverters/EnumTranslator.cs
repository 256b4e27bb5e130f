/*
 * Turns status, threat, type and web-threat enum values into display text for WPF bindings,
 * falling back to the Unknown resource.
 */
using ElreRo.Common.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ElreRo.ValueConverters
{
    public class EnumTranslator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return Language.Resources.Unknown;
            // Each supported enum is matched by type and rendered by its Translate call; other
            // types fall through to Unknown.
            if (value is StatusType statusType) return statusType.Translate();
            if (value is ThreatType threatType) return threatType.Translate();
            if (value is TypeType typeType) return typeType.Translate();
            if (value is WebThreatType webThreatType) return webThreatType.Translate();
            return Language.Resources.Unknown;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported: any value yields an empty string.
            return string.Empty;
        }
    }
}

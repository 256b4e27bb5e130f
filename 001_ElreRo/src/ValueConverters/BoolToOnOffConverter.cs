/*
 * Turns a bool binding value into the localized ON or OFF text and back again. Both directions use
 * one shared two-entry table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using ElreRo.Language;

namespace ElreRo.ValueConverters
{
    public class BoolToOnOffConverter : IValueConverter
    {
        public static readonly Dictionary<bool, string> vals =
            new Dictionary<bool, string>
            {
                {true, Resources.ON},
                {false, Resources.OFF}
            };
        public object Convert(object       value,
                              Type         targetType,
                              object       parameter,
                              CultureInfo  culture)
        {
            return vals[(bool)value];
        }
        public object ConvertBack(object       value,
                                  Type         targetType,
                                  object       parameter,
                                  CultureInfo  culture)
        {
            // The reverse lookup matches the shown text against each table value, ignoring case
            // under the invariant culture. Interpolation turns a null value into an empty string,
            // and text matching neither entry makes First throw.
            return vals.First(v => v.Value.Equals($"{value}", StringComparison.InvariantCultureIgnoreCase)).Key;
        }
    }
}

/*
 * Holds a snapshot of disk, memory and processor figures, each stored through the base class's
 * GetValue and SetValue. Totals, free amounts, the processor name and its usage are strings. The
 * three ...Perc values are floats, so whoever fills the model supplies both the display text and
 * the number for each resource.
 */
using ElreRo.Common.Helpers;
using ElreRo.Common.LicenseHelper;
using System.Collections.Concurrent;

namespace ElreRo.Common.Entities
{
    public class SystemInfoModel : PropertyChangedNotification
    {

        public string DiskTotal
        {
            get { return GetValue(() => DiskTotal); }
            set { SetValue(() => DiskTotal, value); }
        }

        public string DiskFree
        {
            get { return GetValue(() => DiskFree); }
            set { SetValue(() => DiskFree, value); }
        }

        /// <summary>
        /// The value is stored as given, with no range check or computation. The producer decides
        /// whether it is a fraction or a percentage, and keeps it consistent with the matching
        /// text.
        /// </summary>
        public float DiskFreePerc
        {
            get { return GetValue(() => DiskFreePerc); }
            set { SetValue(() => DiskFreePerc, value); }
        }

        public string RamTotal
        {
            get { return GetValue(() => RamTotal); }
            set { SetValue(() => RamTotal, value); }
        }

        public string RamFree
        {
            get { return GetValue(() => RamFree); }
            set { SetValue(() => RamFree, value); }
        }

        public float RamFreePerc
        {
            get { return GetValue(() => RamFreePerc); }
            set { SetValue(() => RamFreePerc, value); }
        }

        public string CpuName
        {
            get { return GetValue(() => CpuName); }
            set { SetValue(() => CpuName, value); }
        }

        public string CpuUsage
        {
            get { return GetValue(() => CpuUsage); }
            set { SetValue(() => CpuUsage, value); }
        }

        public float CpuUsagePerc
        {
            get { return GetValue(() => CpuUsagePerc); }
            set { SetValue(() => CpuUsagePerc, value); }
        }


    }
}

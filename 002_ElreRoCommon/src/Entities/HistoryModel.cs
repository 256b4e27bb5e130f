/*
 * Records the outcome of scans as observable properties for display and XML storage. Setting
 * ThreatsFound or TotalThreatsFound also rewrites the matching display text, and the scan duration
 * is written to XML as a tick count because the TimeSpan property is excluded. The methods work on
 * ThreatsOnLastScan: RecheckReboot settles items waiting on a restart whose files are gone, and
 * the two resolved checks report whether anything still needs action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Enums;
using ElreRo.Common.Extensions;
using ElreRo.Language;
using System.IO;
using System.Xml.Serialization;

namespace ElreRo.Common.Entities
{
    public class HistoryModel : PropertyChangedNotification
    {
        public string QuarantineItems
        {
            get { return GetValue(() => QuarantineItems); }
            set { SetValue(() => QuarantineItems, value); }
        }

        public string DetectedOnLastScan
        {
            get { return GetValue(() => DetectedOnLastScan); }
            set { SetValue(() => DetectedOnLastScan, value); }
        }

        public string DetectedTotal
        {
            get { return GetValue(() => DetectedTotal); }
            set { SetValue(() => DetectedTotal, value); }
        }


        public long ThreatsFound
        {
            get { return GetValue(() => ThreatsFound); }
            set
            {
                SetValue(() => ThreatsFound, value);
                // Zero shows the never-scanned text; otherwise, e.g., 3 becomes the localized
                // detected-items label followed by ": 3".
                DetectedOnLastScan = value == 0 ? Resources.NeverScanned : Resources.TotalItemsDetected + ": " + value;
            }
        }

        public long TotalThreatsFound
        {
            get { return GetValue(() => TotalThreatsFound); }
            set
            {
                SetValue(() => TotalThreatsFound, value);
                // Same rule as ThreatsFound, applied to the running total shown in DetectedTotal.
                DetectedTotal = value == 0 ? Resources.NeverScanned : Resources.TotalItemsDetected + ": " + value;
            }
        }

        public long ScannedOnLastScan
        {
            get { return GetValue(() => ScannedOnLastScan); }
            set { SetValue(() => ScannedOnLastScan, value); }
        }

        /// <summary>
        /// Serialized form of DurationLastScan as an element named Duration holding ticks, e.g. 1.5
        /// seconds is written as 15000000; reading it back rebuilds the TimeSpan.
        /// </summary>
        [XmlElement("Duration")]
        public long m_DurationLastScanTicks
        {
            get
            {
                return DurationLastScan.Ticks;
            }
            set
            {
                DurationLastScan = new TimeSpan(value);
            }
        }

        [XmlIgnore]
        public TimeSpan DurationLastScan
        {
            get { return GetValue(() => DurationLastScan); }
            set { SetValue(() => DurationLastScan, value); }
        }

        public HashSet<ScanedItem> ThreatsOnLastScan
        {
            get { return GetValue(() => ThreatsOnLastScan); }
            set { SetValue(() => ThreatsOnLastScan, value); }
        }


        public bool StartOverLastScan
        {
            get { return GetValue(() => StartOverLastScan); }
            set { SetValue(() => StartOverLastScan, value); }
        }

        public DateTime? ScanDate
        {
            get { return GetValue(() => ScanDate); }
            set { SetValue(() => ScanDate, value); }
        }

        public DateTime SystemScanDate
        {
            get { return GetValue(() => SystemScanDate); }
            set { SetValue(() => SystemScanDate, value); }
        }

        public long BigFilesDeleted
        {
            get { return GetValue(() => BigFilesDeleted); }
            set { SetValue(() => BigFilesDeleted, value); }
        }

        public long DuplicatesDeleted
        {
            get { return GetValue(() => DuplicatesDeleted); }
            set { SetValue(() => DuplicatesDeleted, value); }
        }

        public bool ScheduledScan
        {
            get { return GetValue(() => ScheduledScan); }
            set { SetValue(() => ScheduledScan, value); }
        }

        public OndemandScanType ScanType
        {
            get { return GetValue(() => ScanType); }
            set { SetValue(() => ScanType, value); }
        }

        public List<string> Paths
        {
            get { return GetValue(() => Paths); }
            set { SetValue(() => Paths, value); }
        }

        /// <summary>
        /// The texts are assigned directly rather than through the count setters, so
        /// DetectedOnLastScan starts as "0" while DetectedTotal starts with the never-scanned text.
        /// </summary>
        public HistoryModel()
        {
            ThreatsOnLastScan = new HashSet<ScanedItem>();
            QuarantineItems = "0";
            DetectedOnLastScan = "0";
            DetectedTotal = Resources.NeverScanned;
            ScannedOnLastScan = 0;
            SystemScanDate = DateTime.MinValue;
            BigFilesDeleted = 0;
            DuplicatesDeleted = 0;
        }

        /// <summary>
        /// For each threat whose status is a reboot type, if neither FullPath nor MainPath exists
        /// any more, DeletedReboot becomes Deleted and MovedReboot becomes Quarantined. Returns
        /// true when at least one such item was found, even if its status was another reboot type
        /// and stayed as it was.
        /// </summary>
        public bool RecheckReboot()
        {
            bool changed = false;
            ThreatsOnLastScan.Where(t => t.Status.IsRebootType())?.ForEach(t =>
            {
                if (!File.Exists(t.FullPath) && !File.Exists(t.MainPath))
                {
                    t.Status = (t.Status == StatusType.DeletedReboot ? StatusType.Deleted : t.Status);
                    t.Status = (t.Status == StatusType.MovedReboot ? StatusType.Quarantined : t.Status);
                    changed = true;
                }
            });

            return changed;
        }

        /// <summary>
        /// True when the last scan is flagged to start over or no threat is unresolved; an empty
        /// set also gives true.
        /// </summary>
        public bool AllThreatsResolved()
        {
            return StartOverLastScan || !ThreatsOnLastScan.Any(t => !t.Resolved);
        }

        /// <summary>
        /// Like AllThreatsResolved, but threats whose type is not fixable are left out of the
        /// check.
        /// </summary>
        public bool AllFixableThreatsResolved()
        {
            return StartOverLastScan || !ThreatsOnLastScan.Where(i => i.Type.IsFixableType()).Any(t => !t.Resolved);
        }
    }
}

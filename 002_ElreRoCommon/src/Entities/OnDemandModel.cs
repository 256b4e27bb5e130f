/*
 * Holds the settings and results of one on-demand or scheduled scan as change-notifying properties
 * whose values live in the PropertyChangedNotification value dictionary. The stored state covers
 * paths, scan type, frequency, start date, counters and texts. Beside it sit read-only lookup
 * tables, marked XmlIgnore and JsonIgnore, that supply localized labels, month days, weekdays and
 * quarter-hour times for selection lists. AddPaths fills or trims Paths according to ScanType,
 * using the private nested-path removal and, for quick scans, the reordering step.
 * SetNextStartDate moves StartDate forward from today by the chosen Frequency while keeping its
 * time of day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Serialization;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Extensions;
using ElreRo.Language;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace ElreRo.Common.Entities
{
    public class OnDemandModel : PropertyChangedNotification
    {
        public float Progress
        {
            get => GetValue(() => Progress);
            set => SetValue(() => Progress, value);
        }
        public string UserName
        {
            get => GetValue(() => UserName);
            set => SetValue(() => UserName, value);
        }
        public List<string> Paths
        {
            get => GetValue(() => Paths);
            set => SetValue(() => Paths, value);
        }
        public OndemandScanType ScanType
        {
            get => GetValue(() => ScanType);
            set => SetValue(() => ScanType, value);
        }
        public ScheduledScanFrequency Frequency
        {
            get => GetValue(() => Frequency);
            set => SetValue(() => Frequency, value);
        }
        public DateTime StartDate
        {
            get => GetValue(() => StartDate);
            set => SetValue(() => StartDate, value);
        }
        public int StartDateDay
        {
            get => GetValue(() => StartDateDay);
            set => SetValue(() => StartDateDay, value);
        }
        public DateTime LastScanDate
        {
            get => GetValue(() => LastScanDate);
            set => SetValue(() => LastScanDate, value);
        }
        public double ItemsScaned
        {
            get => GetValue(() => ItemsScaned);
            set => SetValue(() => ItemsScaned, value);
        }
        public double ItemsInfected
        {
            get => GetValue(() => ItemsInfected);
            set => SetValue(() => ItemsInfected, value);
        }
        public double SuspicousItems
        {
            get => GetValue(() => SuspicousItems);
            set => SetValue(() => SuspicousItems, value);
        }
        public TimeSpan ScanDuration
        {
            get => GetValue(() => ScanDuration);
            set => SetValue(() => ScanDuration, value);
        }
        public Guid Id
        {
            get => GetValue(() => Id);
            set => SetValue(() => Id, value);
        }
        public bool Scheduled
        {
            get => GetValue(() => Scheduled);
            set => SetValue(() => Scheduled, value);
        }
        public string UpdateInfo {
            get => GetValue(() => UpdateInfo);
            set => SetValue(() => UpdateInfo, value);
        }
        public string UpdateInfo4Panel {
            get => GetValue(() => UpdateInfo4Panel);
            set => SetValue(() => UpdateInfo4Panel, value);
        }
        public string ScanHeaderText {
            get => GetValue(() => ScanHeaderText);
            set => SetValue(() => ScanHeaderText, value);
        }
        public string ScanHeaderDescription
        {
            get => GetValue(() => ScanHeaderDescription);
            set => SetValue(() => ScanHeaderDescription, value);
        }
        public string NoThreatsFoundMessage
        {
            get => GetValue(() => NoThreatsFoundMessage);
            set => SetValue(() => NoThreatsFoundMessage, value);
        }
        
        /// <summary>
        /// Maps each scan frequency to its localized label; as a get-only property outside the
        /// value dictionary it raises no change events and is left out of XML and JSON
        /// serialization.
        /// </summary>
        [XmlIgnore, JsonIgnore] public Dictionary<ScheduledScanFrequency, string> ScheduledScanFrequencyStore { get; } = new Dictionary<ScheduledScanFrequency, string>
            {
                { ScheduledScanFrequency.Never, Resources.NeverCapitalN},
                { ScheduledScanFrequency.Once,Resources.Once },
                { ScheduledScanFrequency.Daily, Resources.Daily },
                { ScheduledScanFrequency.Weekly, Resources.Weekly },
                { ScheduledScanFrequency.Monthly, Resources.Monthly },
            };

        /// <summary>
        /// Label table for scan types, keyed by the three types that AddPaths handles.
        /// </summary>
        [XmlIgnore, JsonIgnore] public Dictionary<OndemandScanType, string> ScheduledScanScanTypeStore { get; } = new Dictionary<OndemandScanType, string>
        {
            { OndemandScanType.Custom, Resources.CustomScan },
            { OndemandScanType.Full, Resources.FullSystemScan },
            { OndemandScanType.Quick, Resources.QuickScan }
        };

        /// <summary>
        /// Starts Paths as an empty list; unset properties read as default(T), so without this
        /// Paths would be null and the Paths.Clear in AddPaths and the SequenceEqual in Equals
        /// would throw.
        /// </summary>
        public OnDemandModel()
        {
            Paths = new List<string>();
        }
        /// <summary>
        /// Rebuilt on every read from the number of days in the current month, keyed and labeled by
        /// day number; in a 30-day month it holds 1 through 30, so day 31 is offered only in months
        /// that have it.
        /// </summary>
        [XmlIgnore,JsonIgnore]
        public Dictionary<int, string> ScheduledScanStartMonthDay
        {
            get
            {
                var days = new Dictionary<int, string>();
                var numberOfDaysInMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
                for (var i = 1; i <= numberOfDaysInMonth; i++)
                {
                    days.Add(i, $"{i}");
                }

                return days;
            }
        }


        /// <summary>
        /// Keys equal the numeric DayOfWeek values with Sunday as 0, so a chosen key casts straight
        /// to DayOfWeek. Both tables hold the same seven pairs and differ only in whether Sunday is
        /// inserted first or last; any culture whose week does not start on Sunday gets the
        /// Monday-first table.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public Dictionary<int, string> ScheduledScanStartWeekDay
        {
            get
            {
                return CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Sunday ? new Dictionary<int, string>
                { { 0, Resources.Sunday },
                    {1, Resources.Monday },
                    {2, Resources.Tuesday },
                    {3, Resources.Wednesday },
                    {4, Resources.Thursday },
                    {5, Resources.Friday },
                    {6, Resources.Saturday },
                } : new Dictionary<int, string>
                { { 1, Resources.Monday },
                   {2, Resources.Tuesday },
                   {3, Resources.Wednesday },
                   {4, Resources.Thursday },
                   {5, Resources.Friday },
                   {6, Resources.Saturday },
                   { 0, Resources.Sunday },
                };

            }
        }

        /// <summary>
        /// Lists every quarter hour of one day, keyed by a DateTime on a fixed date where only the
        /// time of day matters and labeled in the current culture's short time format. The loop
        /// ends when adding 15 minutes to 23:45 rolls over to 00:00 on the second day, giving 24 ×
        /// 4 = 96 entries.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public Dictionary<DateTime, string> ScheduledScanStartTime
        {
            get
            {
                var times = new Dictionary<DateTime, string>();
                var time = new DateTime(2000, 1, 1, 0, 0, 0);
                while (time.Day == 1)
                {
                    times.Add(time, time.ToShortTimeString());
                    time = time.AddMinutes(15);
                };
                return times;
            }
        }

        /// <summary>
        /// Custom keeps the user's paths and only drops nested ones; Full replaces them with the
        /// "&lt;System&gt;" marker plus every drive from FolderHelper; Quick replaces them with
        /// FolderHelper's special folders, then trims and reorders them. Any other ScanType leaves
        /// Paths unchanged.
        /// </summary>
        public void AddPaths()
        {
            switch (ScanType)
            {
                case OndemandScanType.Custom:
                    RemovePathDublicates();
                    break;
                case OndemandScanType.Full:
                    Paths.Clear();
                    Paths.Add("<System>");
                    Paths.AddRange(FolderHelper.GetAllDrives());
                    RemovePathDublicates();
                    break;
                case OndemandScanType.Quick:
                    Paths.Clear();
                    Paths.AddRange(FolderHelper.GetSpecialFolders());
                    RemovePathDublicates();
                    OrderPaths();
                    break;
            }
        }

        /// <summary>
        /// For each entry p, removes every entry that starts with p plus the directory separator,
        /// compared case-insensitively. With "C:\Data" and "c:\data\Logs", the second is removed,
        /// while "C:\Data2" stays because the separator does not follow the prefix. Only nested
        /// entries are dropped, so two identical strings both stay. The loop walks Paths.Clone()
        /// while RemoveAll edits Paths.
        /// </summary>
        private void RemovePathDublicates()
        {
            Paths.Clone().ForEach(p =>
            {
                p = p + Path.DirectorySeparatorChar;
                Paths.RemoveAll(p1 => p1.StartsWith(p, StringComparison.InvariantCultureIgnoreCase) && !p1.Equals(p, StringComparison.InvariantCultureIgnoreCase));
            });
        }

        /// <summary>
        /// Leaves "&lt;System&gt;" first when present and the user profile folder right after it.
        /// The profile path is inserted at index 0 even when the case-sensitive search did not find
        /// it, so a quick scan always includes it; in that case Remove receives null and changes
        /// nothing.
        /// </summary>
        private void OrderPaths()
        {
            var userProfilePath = FolderHelper.GetUserProfileFolder();

            Paths.Remove(Paths.FirstOrDefault(p => p.Equals(userProfilePath)));
            Paths.Insert(0, userProfilePath);

            if (Paths.Contains("<System>"))
            {
                Paths.Remove("<System>");
                Paths.Insert(0, "<System>");
            }

        }

        /// <summary>
        /// Rebuilds StartDate on today's date with its old hour, minute and second, then adds one
        /// day, seven days or one calendar month, so the next run counts from today rather than
        /// from the previous start. AddMonths clamps to the month's last day: if today is the 31st
        /// and the next month has 30 days, the result is the 30th. Never and Once leave StartDate
        /// as it is.
        /// </summary>
        public void SetNextStartDate()
        {
            switch (Frequency)
            {
                case ScheduledScanFrequency.Daily:
                    StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, StartDate.Hour, StartDate.Minute, StartDate.Second);
                    StartDate = StartDate.AddDays(1);
                    break;
                case ScheduledScanFrequency.Weekly:
                    StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, StartDate.Hour, StartDate.Minute, StartDate.Second);
                    StartDate = StartDate.AddDays(7);
                    break;
                case ScheduledScanFrequency.Monthly:
                    StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, StartDate.Hour, StartDate.Minute, StartDate.Second);
                    StartDate = StartDate.AddMonths(1);
                    break;
            }
        }


        /// <summary>
        /// Compares only progress, scan type, schedule, dates, Id and Paths in order; UserName, the
        /// counters, ScanDuration, StartDateDay and the texts are ignored, and Progress must match
        /// exactly as a float.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherItem = obj as OnDemandModel;
            return otherItem != null && otherItem.Progress == Progress
                                     && otherItem.ScanType == ScanType
                                     && otherItem.Frequency == Frequency
                                     && otherItem.StartDate == StartDate
                                     && otherItem.LastScanDate == LastScanDate
                                     && otherItem.Id == Id
                                     && otherItem.Scheduled == Scheduled
                                     && otherItem.Paths.SequenceEqual(Paths);
        }

        /// <summary>
        /// Delegates to PropertyChangedNotification.GetHashCode, which combines the keys and
        /// non-null values stored in the model's value dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


    }
}

/*
 * Scan status payload holding counts, nullable progress, the current file, infected items and scan
 * type. Duration and TimeSinceLastEventTicks are two views of one stored TimeSpan, so setting
 * either one changes the other. XmlSerializer can't write a TimeSpan's value, so it skips Duration
 * and writes the tick count instead.
 */
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Entities;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ElreRo.Common.Comunication.Response
{
    public class OnDemandResponse
    {
        /// <summary>
        /// Backing store shared by Duration and TimeSinceLastEventTicks.
        /// </summary>
        private System.TimeSpan _duration;

        public double ItemsScaned { get; set; }

        public double ItemsInfected { get; set; }

        public double SuspicousItems { get; set; }

        public float? Progres { get; set; }

        public string CurrentFile { get; set; }

        public bool ScheduledScan { get; set; }
        public HashSet<ScanedItem> InfectedFiles { get; set; }

        [XmlIgnore]
        public System.TimeSpan Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// Serialized as ticks. For example, 1.5 seconds round-trips as 15,000,000.
        /// </summary>
        [XmlElement("TimeSinceLastEvent")]
        public long TimeSinceLastEventTicks
        {
            get { return _duration.Ticks; }
            set { _duration = new System.TimeSpan(value); }
        }

        public OndemandScanType ScanType { get; set; }
    }
}

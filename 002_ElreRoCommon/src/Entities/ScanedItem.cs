/*
 * Turns one ten-field, five-at-sign delimited scan record into a result item and compares items.
 * Parse fills the fields in an object initializer, whose ThreatName assignment also sets
 * ThreatType through the setter; the status downgrade then reads that ThreatType. IsEqual matches
 * items on threat type, path, file name and identity, while CompareTo orders them by Id and then
 * ScannerId.
 */
using System;
using Microsoft.AppCenter.Crashes;
using ElreRo.Common.Enums;
using Newtonsoft.Json;

namespace ElreRo.Common.Entities
{
    public class ScanedItem : IComparable
    {
        private string _threatName;
        public string ThreatName
        {
            get
            {
                return _threatName;
            }
            // A leading "<n>" tag is decoded: every '<' is removed, the number before the first
            // '>' goes through ToThreatType, and the text after it is kept; trailing ']' are then
            // trimmed. For example, "<3>Trojan.X]" gives type 3 and the name "Trojan.X". A null
            // value throws at StartsWith, and a tag without '>' throws at the index.
            set
            {
                _threatName = value;
                if (_threatName.StartsWith("<"))
                {
                    _threatName = _threatName.Replace("<", "");
                    ThreatType = int.Parse(_threatName.Split(new char[] { '>' })[0]).ToThreatType();
                    _threatName = _threatName.Split(new char[] { '>' })[1];
                }
                if (_threatName.EndsWith("]"))
                {
                    _threatName = _threatName.TrimEnd(new char[] { ']' });
                }
            }
        }

        public bool Resolved { get; set; }
        public bool Selected { get; set; }

        public StatusType Status { get; set; }
        public string Path { get; set; }
        public long Id { get; set; }

        public long ScannerId { get; set; }

        public ThreatType ThreatType { get; set; }

        //status by engine
        public StatusType EngineStatus { get; set; }

        public TypeType Type { get; set; }

        public string MainPath { get; set; }

        public Browser Browser { get; set; }

        public bool IsRebootType
        {
            get
            {
                return (Status.IsRebootType());
            }
        }
        public string FileName { get; set; }
        public string RegistryPath { get; set; }
        public string RegistryKey { get; set; }

        /// <summary>
        /// Computed properties marked JsonIgnore are left out of Json.NET serialization.
        /// </summary>
        [JsonIgnore]
        public string FullPath
        {
            // Returns FileName when Path is empty, so null or empty if both are. Returns Path when
            // FileName is empty, and otherwise the two joined.
            get
            {
                if (String.IsNullOrEmpty(Path))
                {
                    return FileName;
                }

                if (String.IsNullOrEmpty(FileName))
                {
                    return Path;
                }

                return System.IO.Path.Combine(Path, FileName);
            }
        }

        public QuarStatus QuarStatus { get; set; }
        public bool InArchive { get; set; }

        //used by gui
        [JsonIgnore]
        public bool ShowCheckBox
        {
            // Only unresolved items whose Type passes IsFixableType get a checkbox.
            get
            {
                return !Resolved && Type.IsFixableType();
            }
        }

        public string Raw { get; set; }

        public static ScanedItem Parse(string text)
        {
            return TryCatch.Exec<ScanedItem>(() =>
            {
                string[] parts = text?.Split(new string[] { "@@@@@" }, StringSplitOptions.None);
                if (parts.Length != 10)
                {
                    AppCenterHelper.TrackError(new ApplicationException("ScanedItem.Parse failed to parse:" + text));
                    return null;
                }

                ScanedItem rv = null;
                try
                {
                    // Fields 2 to 4 are joined without separators into Path. Field 4 also becomes
                    // RegistryKey and sets InArchive when it is non-empty, and an empty field 9
                    // gives ScannerId 0.
                    rv = new ScanedItem()
                    {
                        Raw = text,
                        Id = long.Parse(parts[0]),
                        Type = int.Parse(parts[1]).ToTypeType(),
                        InArchive = !String.IsNullOrEmpty(parts[4]),
                        Path = parts[2] + parts[3] + parts[4],
                        ThreatName = parts[7],
                        Status = int.Parse(parts[5]).ToStatusType(),
                        Resolved = parts[6] == "1",
                        MainPath = parts[2],
                        ScannerId = string.IsNullOrEmpty(parts[9]) ? 0 : int.Parse(parts[9]),
                        RegistryPath = parts[3],
                        RegistryKey = parts[4]
                    };

                    // This check must follow the initializer, because ThreatType is set only while
                    // ThreatName is assigned; an Infected PUP becomes Issue.
                    if (rv.Status.Equals(StatusType.Infected))
                    {
                        if (rv.ThreatType.Equals(ThreatType.PUP))
                        {
                            rv.Status = StatusType.Issue; //lower to Issue because not real threat;
                        }
                    }

                    // EngineStatus receives the status after the downgrade, not the raw value from
                    // field 5.
                    rv.EngineStatus = rv.Status;
                }
                catch (Exception ex)
                {
                    // Any failure while converting the fields is logged with the raw text and
                    // yields null.
                    rv = null;
                    AppCenterHelper.TrackError("ScanedItem.Parse failed to parse" + text + ":", ex);
                }

                return rv;
            },
        ex =>
        {
            // Failures routed to this handler also yield null.
            return null;
        });
        }

        public bool IsEqual(ScanedItem scanedItem)
        {
            if (!ThreatType.Equals(scanedItem.ThreatType))
            {
                return false;
            }

            if (!IsStringsEqual(Path, scanedItem.Path))
            {
                return false;
            }

            if (!IsStringsEqual(FileName, scanedItem.FileName))
            {
                return false;
            }

            // An Id of 0 on this item matches any Id. The check is one-sided, so a.IsEqual(b) can
            // be true while b.IsEqual(a) is false.
            if (Id ==0 || (scanedItem.Id == this.Id && scanedItem.ScannerId == ScannerId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null and empty count as equal; other strings compare with ordinal, case-sensitive
        /// Equals.
        /// </summary>
        private bool IsStringsEqual(string str1, string str2)
        {
            if (String.IsNullOrEmpty(str1)!= String.IsNullOrEmpty(str2))
            {
                return false;
            }

            if (String.IsNullOrEmpty(str1))
            {
                return true;
            }

            if (str1.Equals(str2))
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"{Status} - {ThreatName} found at {Path}";
        }

        public int CompareTo(object obj)
        {
            return TryCatch.Exec<int>(() =>
            {
                // Sorts in descending order: for this.Id 5 and item.Id 3 it returns -1, placing 5
                // first. Equal Ids fall back to ScannerId the same way, and equal Id and ScannerId
                // give 0.
                ScanedItem item = obj as ScanedItem;
                if (item != null)
                {
                    if (item.Id == this.Id && item.ScannerId == this.ScannerId)
                    {
                        return 0;
                    }
                    else if (item.Id == this.Id)
                    {
                        if (item.ScannerId <= this.ScannerId)
                        {
                            return -1;
                        }

                        return 1;
                    }
                    else if (item.Id <= this.Id)
                    {
                        return -1;
                    }

                    return 1;
                }

                // A null or non-ScanedItem argument returns -1.
                return -1;
            },
            (ex) =>
            {
                // An exception returns 0, treating the pair as equal.
                return 0;
            });
        }
    }
}

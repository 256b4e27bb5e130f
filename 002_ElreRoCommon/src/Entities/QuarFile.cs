/*
 * Models one quarantined-file record parsed from a five-at-sign delimited line. SweepedPath is
 * derived from Path, either by Parse or lazily by its getter when it is empty.
 */
using System;
using ElreRo.Common.Extensions;

namespace ElreRo.Common.Entities
{
    public class QuarFile
    {
        private string _sweepedPath;

        public string Id { get; set; }
        public string Path { get; set; }
        public string SweepedPath
        {
            get
            {
                if (String.IsNullOrEmpty(_sweepedPath))
                {
                    _sweepedPath = GetSweepedPath();
                }

                return _sweepedPath;
            }
            set
            {
                _sweepedPath = value;
            }
        }
        public string ThreatName { get; set; }
        public DateTime QuarantineDate { get; set; }
        public long FileSize { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// Fields are joined with double bars and an empty slot after ThreatName, not with the
        /// "@@@@@" separator that Parse splits on.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}||{1}||{2}||||{3}||{4}||{5}",
                Id, Path, ThreatName, QuarantineDate, FileSize, Hash);
        }

        public static QuarFile Parse(string text)
        {
            // Null text or any count other than eight fields returns null; malformed numbers in
            // fields 4 or 5 throw instead.
            string[] parts = text?.Split(new string[] { "@@@@@" }, StringSplitOptions.None);
            if (parts == null || parts.Length!=8)
            {
                return null;
            }

            QuarFile rv = new QuarFile();
            rv.Id = parts[0];
            rv.Path = parts[1];
            rv.SweepedPath = parts[1].Split(new string[] { "=>" }, StringSplitOptions.RemoveEmptyEntries)[0].Replace("\\\\?\\","");
            rv.ThreatName = parts[2];
            rv.QuarantineDate = uint.Parse(parts[4]).ConvertToDate();
            rv.FileSize = long.Parse(parts[5]);
            rv.Hash = parts[6];
            rv.SweepedPath = rv.GetSweepedPath();
            return rv;
        }

        /// <summary>
        /// Keeps the text before the first "=&gt;" and removes each \\?\ prefix, e.g.
        /// \\?\C:\a.exe=&gt;x gives C:\a.exe; a null Path throws.
        /// </summary>
        private string GetSweepedPath()
        {
            return this.Path.Split(new string[] { "=>" }, StringSplitOptions.RemoveEmptyEntries)[0].Replace("\\\\?\\", "");
        }
    }


}

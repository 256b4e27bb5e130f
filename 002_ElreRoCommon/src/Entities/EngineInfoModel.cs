/*
 * Reads a scanner engine's version file into observable fields. The path constructor calls
 * ParseFromFile, which checks that the file exists, records its UTC write time, then hands up to
 * four lines to ParseLine, where each key:value line sets the signature count, update time or
 * version. A failed read is retried after a short pause, and once retries run out the thrown error
 * names the processes locking the file. Finally Path is set to the directory two levels above the
 * file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElreRo.Common.Extensions;
using ElreRo.Common.Helpers;

namespace ElreRo.Common.Entities
{
    /// <summary>
    /// version.txt
    /// Signature number: 3655128
    /// Update time : 1517241007
    /// Update time GMT: 1517241007
    /// Version:0.10.6.61
    /// </summary>
    public class EngineInfoModel : PropertyChangedNotification
    {
        /// <summary>
        /// Up to five retries after the first read, so at most six attempts about 100 ms apart.
        /// </summary>
        private const int maxRetries = 5;

        #region DUPLICATION FROM SCANNER ENGINE

        public string Path { get; set; }

        public string LastScanDate
        {
            get { return GetValue(() => LastScanDate); }
            set { SetValue(() => LastScanDate, value); }
        }

        public string SignaturesUpdateDate
        {
            get { return GetValue(() => SignaturesUpdateDate); }
            set { SetValue(() => SignaturesUpdateDate, value); }
        }

        public uint TotalSignatures
        {
            get { return GetValue(() => TotalSignatures); }
            set { SetValue(() => TotalSignatures, value); }
        }

        public DateTime UpdateTime { get; set; }
        public uint SignaturesCount { get; set; }
        public uint UpdatetimeUnix { get; set; }
        public string Version { get; set; }
        public DateTime UpdateFileDate { get; set; }

        #endregion

        public EngineInfoModel()
        {

        }

        /// <summary>
        /// Throws ApplicationException when the file is missing or still unreadable after all
        /// retries.
        /// </summary>
        public EngineInfoModel(string iPath)
        {
            ParseFromFile(iPath);
        }

        private void ParseFromFile(string iPath, int retry = 0)
        {
            if (!File.Exists(iPath))
            {
                throw new ApplicationException("Path not found");
            }
            UpdateFileDate = new FileInfo(iPath).LastWriteTimeUtc;
            string line;
            // Only the first four lines are parsed; reading stops at the fifth, so any later keys
            // are ignored.
            var linesLeft = 4;
            try
            {
                using (var file = new StreamReader(iPath))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        if (linesLeft <= 0)
                            break;
                        linesLeft--;
                        ParseLine(line);
                    }
                }
            }
            catch (Exception ex)
            {
                // Retries by recursion with retry raised by one; once retry reaches 5 this check
                // fails and the lock report below is thrown instead.
                if (maxRetries > retry)
                {
                    Task.Delay(100).Wait();
                    retry++;
                    ParseFromFile(iPath, retry);
                    // The return keeps this failed call from setting Path again after the nested
                    // call already did.
                    return;
                }


                var locked = FileUtil.WhoIsLocking(iPath);
                var lockedByInfo = String.Join(";",locked.Select(l => l.ProcessName+":"+l.StartInfo?.WorkingDirectory));
                throw new ApplicationException($"EngineInfoModel.constructor can't read file({retry} retries), file is locked by:{lockedByInfo} ", ex);
            }
            // Grandparent of the file: for C:\Engine\data\version.txt, Path becomes C:\Engine.
            Path = Directory.GetParent(iPath).Parent.FullName ?? "";
        }

        /// <summary>
        /// Splits at the first colon only, so "Signature number: 42" gives key "Signature number"
        /// and value "42"; both are trimmed, lines without a colon are skipped and unknown keys
        /// change nothing.
        /// </summary>
        private void ParseLine(string line)
        {
            var valueStarter = new char[] { ':' };
            var pair = line.Split(valueStarter, 2);
            if (pair.Length != 2) return;
            var val = pair[1].Trim();
            switch (pair[0].Trim())
            {
                case "Signature number":
                    uint numberOfSignatures = 0;
                    SignaturesCount = 0;
                    // A value that is not a valid uint leaves SignaturesCount at 0.
                    if (uint.TryParse(val, out numberOfSignatures)) SignaturesCount = numberOfSignatures;
                    break;
                case "Update time":
                // Both keys write the same fields, so whichever comes later in the file wins; on a
                // bad number UpdatetimeUnix is reset to 0 but UpdateTime keeps its earlier value.
                case "Update time GMT":
                    uint updatetime = 0;
                    UpdatetimeUnix = 0;
                    if (uint.TryParse(val, out updatetime))
                    {
                        UpdatetimeUnix = updatetime;
                        UpdateTime = UpdatetimeUnix.ConvertToDate();
                    }
                    break;
                case "Version":
                    Version = val;
                    break;
            }
        }

        public override string ToString()
        {
            return $"Definitions:{SignaturesCount}, updated:{UpdateTime}";
        }
    }
}

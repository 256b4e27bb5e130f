/*
 * Turns scan history records and their threat items into two output shapes: nested string-keyed
 * dictionaries for serialization, and plain multi-line text. Each HistoryModel converter calls the
 * matching ScanedItem converter for every entry in ThreatsOnLastScan, so that collection must not
 * be null. The class keeps no state, so one instance can be reused.
 */
using ElreRo.Common.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElreRo.Common.ModelTransfotmator
{
    public class ModelTransformer
    {
        public  IEnumerable<Dictionary<string, object>> ToDictionary(IEnumerable<HistoryModel> modelList)
        {
            // Select is deferred, so each record is converted only when the result is enumerated.
            return modelList.Select(ToDictionary);
        }

        public  Dictionary<string, object> ToDictionary(HistoryModel model)
        {
            var resultDict = new Dictionary<string, object>();
            // A null ScanDate becomes DateTime.MinValue and prints as "0001-01-01 00:00:00"; HH
            // gives 24-hour time.
            resultDict.Add("ScanDate", (model.ScanDate ?? DateTime.MinValue).ToString("yyyy-MM-dd HH:mm:ss"));
            // Interpolation turns a null value into an empty string and calls ToString on anything
            // else, so every value here except Paths and the threat list is a string.
            resultDict.Add("DurationLastScan", $"{ model.DurationLastScan }");
            resultDict.Add("ScanType", $"{ model.ScanType }");
            // Paths is stored as the model holds it, without conversion.
            resultDict.Add("Paths", model.Paths);
            resultDict.Add("ScheduledScan", $"{ model.ScheduledScan }");
            resultDict.Add("ScannedOnLastScan", $"{ model.ScannedOnLastScan }");
            resultDict.Add("ThreatsFound", $"{ model.ThreatsFound }");
            resultDict.Add("StartOverLastScan", $"{ model.StartOverLastScan }");
            // The stored value is a lazy query, evaluated when the dictionary is serialized, so it
            // reflects ThreatsOnLastScan at that moment.
            resultDict.Add("ThreatsOnLastScan", model.ThreatsOnLastScan.Select(ToDictionary));

            return resultDict;
        }

        public  Dictionary<string, object>  ToDictionary(ScanedItem model)
        {
            // Null strings become "" so that consumers always get string values.
            return new Dictionary<string, object>()
            {
                 { "Path", model.Path ?? "" },
                 { "MainPath", model.MainPath ?? "" },
                 { "Type", $"{ model.Type }" },
                 { "ThreatType", $"{ model.ThreatType }" },
                 { "ThreatName", model.ThreatName ?? "" },
                 { "Status", $"{ model.Status }" },
                { "EngineStatus", $"{ model.EngineStatus }" },
                { "Resolved", $"{ model.Resolved }" }
            };
        }

        /// <summary>
        /// A separator line follows every record, including the last; an empty list gives an empty
        /// string.
        /// </summary>
        public  string Transform(IEnumerable<HistoryModel> modelList)
        {
            var sb = new StringBuilder();
            foreach (var m in modelList)
            {
                sb.AppendLine(Transform(m));
                sb.AppendLine("==================================================================================");
            }

            return sb.ToString();
        }

        public  string Transform(HistoryModel model)
        {
            var sb = new StringBuilder();

            // ScanDate uses the current culture's default formatting here, unlike the fixed format
            // in ToDictionary. This text form also leaves out ScanType, Paths and ScheduledScan.
            sb.AppendLine($"ScanDate = {model.ScanDate}");
            sb.AppendLine($"DurationLastScan = {model.DurationLastScan}");
            sb.AppendLine($"ScannedOnLastScan = {model.ScannedOnLastScan}");
            sb.AppendLine($"ThreatsFound = {model.ThreatsFound}");
            sb.AppendLine($"StartOverLastScan = {model.StartOverLastScan}");

            foreach (var t in model.ThreatsOnLastScan)
            {
                // A blank line separates each threat block from the one before it.
                sb.AppendLine("");
                sb.AppendLine(Transform(t));
            }

            return sb.ToString();
        }

        public  string Transform(ScanedItem model)
        {
            var sb = new StringBuilder();

            // Concatenating a null string adds nothing, so a missing path prints as "Path = ".
            sb.AppendLine("Path = " + model.Path);
            sb.AppendLine("MainPath = " + model.MainPath);
            sb.AppendLine($"Type = {model.Type}");
            sb.AppendLine($"ThreatType = {model.ThreatType}");
            sb.AppendLine("ThreatName = " + model.ThreatName);
            sb.AppendLine($"Status = {model.Status}");
            sb.AppendLine($"EngineStatus = {model.EngineStatus}");
            sb.AppendLine($"Resolved = {model.Resolved}");
            return sb.ToString();
        }
    }
}

/*
 * Bundles engine info, one history record and the set of last on-demand scan items into one
 * payload.
 */
using System.Collections.Generic;
using ElreRo.Common.Entities;

namespace ElreRo.Common.Comunication.Response
{
    public class EngineInfoResponse
    {
        public EngineInfoModel EngineInfo { get; set; }

        public HistoryModel History { get; set; }

        public HashSet<ScanedItem> LastOnDemandResults { get; set; }
    }
}

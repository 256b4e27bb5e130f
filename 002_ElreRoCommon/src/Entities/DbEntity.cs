/*
 * Aggregates the stored application data in one object: the current history record, past history
 * records, white-list entries, on-demand scan results and settings, each starting as an empty
 * instance.
 */
using System.Collections.Generic;
using ElreRo.Common.Comunication;

namespace ElreRo.Common.Entities
{
    public class DbEntity : PropertyChangedNotification
    {
        public HistoryModel History { get; set; } = new HistoryModel();
        public List<HistoryModel> HistoryList { get; set; } = new List<HistoryModel>();

        public HashSet<WhiteListItem> WhiteList { get; set; }= new HashSet<WhiteListItem>();
        public HashSet<ScanedItem> OnDemandResults { get; set; } = new HashSet<ScanedItem>();

        public SettingsModel Settings { get; set; } = new SettingsModel();
    }
}

using System.Collections.Generic;

namespace ElreRo.Common.CCDB.Model
{
    /// <summary>
    /// Root of files.json, with its version, date and list of entries.
    /// </summary>
    public class FilesModel
    {
        public long version { get; set; }
        public uint date { get; set; }
        public string pubkey { get; set; } = "-";
        /// <summary>
        /// Starts as an empty list, so a model built in code has no null list.
        /// </summary>
        public List<FileModel> files { get; set; } = new List<FileModel>();
    }
}

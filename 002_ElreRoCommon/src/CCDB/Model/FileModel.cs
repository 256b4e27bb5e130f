/*
 * Describes one entry of the definition index, as deserialized from files.json.
 */
namespace ElreRo.Common.CCDB.Model
{
    public class FileModel
    {
        public string fileName { get; set; }
        public long engineVersion { get; set; }
        public string func { get; set; }
        public string sig { get; set; }
        public string hash { get; set; }
    }
}

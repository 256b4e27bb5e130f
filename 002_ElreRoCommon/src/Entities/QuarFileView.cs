/*
 * Adds a Checked selection flag to the quarantined-file record.
 */
namespace ElreRo.Common.Entities
{
    public class QuarFileView:QuarFile
    {
        public bool Checked { get; set; }
    }
}

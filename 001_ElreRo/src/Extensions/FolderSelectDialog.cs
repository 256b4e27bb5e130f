using System.Linq;

namespace ElreRo.Extensions
{
    /// <summary>
    /// Folder picker on FolderSelector's FolderBrowserDialog. That dialog picks one folder, so
    /// Multiselect is kept but not honoured: FileNames holds the chosen folder, or nothing when
    /// the dialog is cancelled.
    /// </summary>
    public class FolderSelectDialog
    {
        public bool Multiselect { get; set; }
        public string[] FileNames { get; private set; } = new string[0];

        public bool ShowDialog()
        {
            var folder = Helpers.FolderSelector.Get();
            FileNames = folder == string.Empty ? new string[0] : new[] { folder };
            return FileNames.Any();
        }
    }
}

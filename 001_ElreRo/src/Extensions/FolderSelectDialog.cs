using System.Windows.Forms;

namespace ElreRo.Extensions
{
    /// <summary>
    /// Folder picker on Windows Forms' FolderBrowserDialog. That dialog picks one folder, so
    /// Multiselect is kept but not honoured: FileNames holds the chosen folder, or nothing when
    /// the dialog is cancelled.
    /// </summary>
    public class FolderSelectDialog
    {
        public bool Multiselect { get; set; }
        public string[] FileNames { get; private set; } = new string[0];

        public bool ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var ok = dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dialog.SelectedPath);
                FileNames = ok ? new[] { dialog.SelectedPath } : new string[0];
                return ok;
            }
        }
    }
}

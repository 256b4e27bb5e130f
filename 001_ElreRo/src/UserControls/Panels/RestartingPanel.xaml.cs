/*
 * Shows a restarting panel; a non-empty title replaces the heading text, while null or empty keeps
 * the XAML default.
 */
#region

using System.Windows.Controls;

#endregion

namespace ElreRo.UserControls.Panels
{
    /// <summary>
    ///     Interaction logic for RestartingPanel.xaml
    /// </summary>
    public partial class RestartingPanel : UserControl
    {
        public RestartingPanel(string title = "")
        {
            InitializeComponent();

            if (!string.IsNullOrEmpty(title))
                Title.Text = title;
        }
    }
}

/*
 * Fills a pop-up with a threat's name, type, location and status, each shown as a gray label above
 * a bold value, and closes it through the main window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Windows;
using LanguageResources = ElreRo.Language.Resources;

namespace ElreRo.UserControls.Panels
{
    /// <summary>
    /// Interaction logic for UnresolvedThreatPanel.xaml. Shows what is known of a threat the scan
    /// could not resolve.
    /// </summary>
    public partial class UnresolvedThreatPanel : UserControl
    {
        public UnresolvedThreatPanel(ScanedItem scanedItem)
        {
            InitializeComponent();
            TitleText.Text = LanguageResources.UnresolvedThreats;
            // Keyed by translated label; each pair becomes two lines below.
            var details = new Dictionary<string, string>
            {
                {LanguageResources.ThreatName, scanedItem.ThreatName},
                {LanguageResources.Type, scanedItem.Type.Translate()},
                {LanguageResources.Location, scanedItem.FullPath},
                {LanguageResources.Status, scanedItem.Status.Translate()}
            };
            foreach (var detail in details)
            {
                DetailLines.Children.Add(new TextBlock { Style = (Style)FindResource("Text13Gray"), Text = detail.Key });
                // Wraps so a long path stays whole; the 6-pixel bottom margin separates one pair
                // from the next label.
                DetailLines.Children.Add(new TextBlock { Style = (Style)FindResource("Text13Bold"), Text = detail.Value, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
            }
            CloseBtn.Text = LanguageResources.Close;
        }

        private void CloseBtn_MouseUp(object sender, MouseButtonEventArgs e) => MainWindow.Instance()?.HidePopUpPanel();
    }
}

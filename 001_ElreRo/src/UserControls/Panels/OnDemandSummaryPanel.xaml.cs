/*
 * Builds a pop-up summary of the last scan from the threats in a HistoryModel: one bold line per
 * translated status with its count, plus a restart button shown only when some threat needs a
 * reboot. Both buttons close the pop-up through MainWindow, and the restart button also hands over
 * the restart action given at construction.
 */
using System;
using System.Linq;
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
    /// Interaction logic for OnDemandSummaryPanel.xaml. Counts the last scan's threats by status;
    /// when one needs a reboot it offers to restart the computer.
    /// </summary>
    public partial class OnDemandSummaryPanel : UserControl
    {
        private readonly Action _restartPc;

        public OnDemandSummaryPanel(HistoryModel historyModel, Action restartPc)
        {
            InitializeComponent();
            _restartPc = restartPc;
            TitleText.Text = LanguageResources.ThreatScanResults;
            // Null entries are skipped. Statuses that translate to the same text share one line,
            // and lines follow the order in which each status first appears. With no threats there
            // are no lines.
            foreach (var group in historyModel.ThreatsOnLastScan.Where(t => t != null).GroupBy(t => t.Status.Translate()))
            {
                StatusLines.Children.Add(new TextBlock
                {
                    Style = (Style)FindResource("Text13Bold"),
                    Text = $"{group.Key}: {group.Count()}"
                });
            }
            DoneBtn.Text = LanguageResources.Done;
            DoneBtn.ButtonStyle = CcButtonStyle.White;
            RestartBtn.Text = LanguageResources.RestartNow;
            RestartBtn.Visibility = historyModel.ThreatsOnLastScan.Any(t => t != null && t.IsRebootType) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Nothing happens if there is no main window instance.
        /// </summary>
        private void RestartBtn_MouseUp(object sender, MouseButtonEventArgs e) => MainWindow.Instance()?.HidePopUpPanel(_restartPc);

        private void DoneBtn_MouseUp(object sender, MouseButtonEventArgs e) => MainWindow.Instance()?.HidePopUpPanel();
    }
}

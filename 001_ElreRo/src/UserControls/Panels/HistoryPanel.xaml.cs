/*
 * A WPF panel that binds to the shared history model and tracks two static controller events. The
 * constructor subscribes both handlers, and each handler moves its work onto the UI thread. The
 * last-scan heading turns red unless every threat is resolved and none needs a reboot. The clicks
 * navigate to the on-demand scan screen or to the quarantine settings tab. Dispose removes both
 * subscriptions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElreRo.Common.Enums;
using ElreRo.Controllers;
using ElreRo.UserControls.Screens;

namespace ElreRo.UserControls.Panels
{
    public partial class HistoryPanel : UserControl, IDisposable
    {
        public HistoryPanel()
        {
            InitializeComponent();

            // The model is shared, not owned, so the quarantine count set later reaches the
            // bindings.
            DataContext = DataBaseControler.HistoryModel;
            // These static events hold a reference to the panel until Dispose unsubscribes it.
            QuarantineControler.QuarantineReceived += QuarantineDataRenewed;
            DataBaseControler.OnDemandResultsReceived += OnDemandResultsReceived;
        }

        #region Event Handlers
        public void OnDemandResultsReceived(object sender, EventArgs eventArgs)
        {
            // The event may arrive off the UI thread, so the style changes are queued on this
            // control's dispatcher.
            Dispatcher.InvokeAsync(() =>
            {
                if (DataBaseControler.HistoryModel.AllThreatsResolved())
                {
                    // Example: if all threats are resolved but one needs a reboot, this check
                    // fails and the code below applies the red style.
                    if (!DataBaseControler.HistoryModel.ThreatsOnLastScan.Any(t => t.Status.IsRebootType()))
                    {
                        LastScanLabel.Style = FindResource("Text24SemiBold") as Style;
                        LastScanDescription.Style = FindResource("Text12Gray") as Style;
                        return;
                    }
                }
                LastScanLabel.Style = FindResource("Text24SemiBoldRed") as Style;
                LastScanDescription.Style = FindResource("Text12Gray") as Style;
            });
        }

        private void LastScanClicked(object sender, EventArgs e)
        {
            Windows.MainWindow.Instance()?.ShowOndemandScreen();
        }

        private void QuarantineClicked(object sender, EventArgs e)
        {
            Windows.MainWindow.Instance().SettingsTab.IsSelected = true;
            SettingsScreen.Instance.QuarantineTabItem.IsSelected = true;
        }

        internal void QuarantineDataRenewed(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // The count is stored as text, so three quarantined files give "3".
                DataBaseControler.HistoryModel.QuarantineItems =
                    $"{QuarantineControler.QuarFiles.Count()}";
            });
        }

        #endregion




        #region IDispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool clean)
        {
            // The clean flag is ignored, and both handlers are removed on every call.
            QuarantineControler.QuarantineReceived -= QuarantineDataRenewed;
            DataBaseControler.OnDemandResultsReceived -= OnDemandResultsReceived;
        }
        #endregion

    }
}

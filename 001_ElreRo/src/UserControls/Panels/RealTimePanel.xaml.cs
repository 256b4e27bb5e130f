/*
 * Runs the real-time protection panel, which has three toggles: real-time scanning,
 * anti-ransomware and web protection. The toggles are bound through RealTimePanelModel, which is
 * the DataContext. Controller events for settings, station status, infections and web status are
 * moved onto the dispatcher and update the model's checked and enabled flags. Most handlers then
 * call ShowHideLoadingGif, which matches the busy gifs to those flags. A user toggle writes to
 * DataBaseControler.SettingsModel and, for scan, web and anti-ransomware switch-off, locks that
 * toggle until a status reply arrives. Without premium features, switching a toggle on shows a
 * premium popup and turns it back off.
 */
#region

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Controllers;
using ElreRo.Helpers;
using ElreRo.UserControls.Controls;
using ElreRo.UserControls.Screens;
using ElreRo.Windows;

#endregion

namespace ElreRo.UserControls.Panels
{
    /// <summary>
    ///     Interaction logic for RealTimePanel.xaml
    /// </summary>
    public partial class RealTimePanel : IUserControl
    {
        /// <summary>
        /// Holds the checked, enabled and paused flags that the XAML binds to; it is created before
        /// InitializeComponent so it exists when the bindings are set up.
        /// </summary>
        public RealTimePanelModel RealTimePanelModel;

        /// <summary>
        /// Stays false until the first settings notification reaches SettingsModelChanged; until
        /// then the web status handlers ignore events.
        /// </summary>
        private bool _webProtectionInitialized;

        public RealTimePanel()
        {
            RealTimePanelModel = new RealTimePanelModel();

            InitializeComponent();
            
            // All toggles start locked until settings arrive, because ShowHideLoadingGif keeps
            // them disabled while the settings model is not ready.
            RealTimePanelModel.ScanCheckBoxEnabled = false;
            RealTimePanelModel.AntiRansomwareCheckBoxEnabled = false;
            RealTimePanelModel.WebCheckBoxEnabled = false;

            RealTimePanelModel.EnableNotification = true;
            RealTimePanelModel.RealTimePaused = false;

            DataContext = RealTimePanelModel;
            ShowHideLoadingGif();

            // Subscriptions are made after DataContext is set, so any handler that fires later
            // finds the model already bound.
            DataBaseControler.SettingsReceived += SettingsModelReceived;
            RealTimeControler.RealtimeInfectionReceived += RealtimeInfectionReceived;
            RealTimeControler.RealtimeInfoReceived += RealtimeInfoReceived;
            WebControler.StartedReceived += StartedReceived;
            WebControler.EnvelopeReceived += WebReceivedEnvelope;
            DataBaseControler.SettingsModel.PropertyChanged += SettingsModelChanged;

            // Starts the real-time station whenever it reports being down.
            var timer = new System.Timers.Timer(10000);
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// Forwards a full settings load as a change with null arguments, which makes
        /// SettingsModelChanged refresh every toggle instead of one property.
        /// </summary>
        public void SettingsModelReceived(object sender, EventArgs eventArgs)
        {
            SettingsModelChanged(null, null);
        }

        /// <summary>
        ///     Settings is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void SettingsModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // The first settings change of any kind opens the gate for StartedReceived and
            // WebReceivedEnvelope.
            if (!_webProtectionInitialized)
            {
                _webProtectionInitialized = true;
            }

            Dispatcher.InvokeAsync(() =>
            {
                // A null argument means a full refresh; otherwise only the toggle for the changed
                // property is updated. When premium features are unavailable, each flag is forced
                // to false whatever the stored setting is.
                if (e == null || e.PropertyName.Equals("RealTimeScanEnabled", StringComparison.InvariantCultureIgnoreCase))
                    RealTimePanelModel.ScanCheckBoxChecked = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable()
                        ? DataBaseControler.SettingsModel.RealTimeScanEnabled : false;

                if (e == null || e.PropertyName.Equals("AntiRansomwareEnabled", StringComparison.InvariantCultureIgnoreCase))
                    RealTimePanelModel.AntiRansomwareChecked = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable()
                        ? DataBaseControler.SettingsModel.AntiRansomwareEnabled : false;

                if (e == null || e.PropertyName.Equals("WebProtectionEnabled", StringComparison.InvariantCultureIgnoreCase))
                    RealTimePanelModel.WebCheckBoxChecked = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable()
                        ? DataBaseControler.SettingsModel.WebProtectionEnabled : false;

                // Paused means a pause end time is stored; a null RealTimePausedTill counts as not
                // paused.
                if (e == null || e.PropertyName.Equals("RealTimePausedTill", StringComparison.InvariantCultureIgnoreCase))
                    RealTimePanelModel.RealTimePaused = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable()
                        ? DataBaseControler.SettingsModel.RealTimePausedTill != null : false;
                
                // This reads the model flag set just above, so on a full refresh the checkbox
                // pause display uses the fresh RealTimePaused value.
                if (e == null || e.PropertyName.Equals("RealTimePaused", StringComparison.InvariantCultureIgnoreCase))
                    StartScanCheckBox.IsPaused = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable() ? RealTimePanelModel.RealTimePaused : false;

                ShowHideLoadingGif();
            });
        }

        /// <summary>
        /// Runs on a timer pool thread every 10 seconds; it acts only when the station is exactly
        /// Stoped, and it ignores transitional statuses.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (RealTimeControler.StationStatus != StationStatus.Stoped) return;

            RealTimeControler.RealTimeStartStop(true);
        }

        /// <summary>
        ///     Show/hide status gif. Enable/disable buttons
        /// </summary>
        private void ShowHideLoadingGif()
        {
            Dispatcher.InvokeAsync(() =>
            {
                // While settings are not loaded, all toggles stay disabled, and the gif visibility
                // is left as it was.
                if (!DataBaseControler.SettingsModel.IsReady())
                {
                    RealTimePanelModel.ScanCheckBoxEnabled = false;
                    RealTimePanelModel.AntiRansomwareCheckBoxEnabled = false;
                    RealTimePanelModel.WebCheckBoxEnabled = false;
                    return;
                }

                // Without premium, the gifs are hidden and the toggles enabled, so a click reaches
                // CheckPremiumFeature and shows the premium popup instead of waiting on a station.
                if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
                {
                    realTimeBusyGif.Visibility = Visibility.Collapsed;
                    arwBusyGif.Visibility = Visibility.Collapsed;
                    webprotectionBusyGif.Visibility = Visibility.Collapsed;

                    RealTimePanelModel.ScanCheckBoxEnabled = true;
                    RealTimePanelModel.AntiRansomwareCheckBoxEnabled = true;
                    RealTimePanelModel.WebCheckBoxEnabled = true;
                    return;
                }

                RealTimePanelModel.WebCheckBoxEnabled = true;

                // With premium, each gif is the inverse of its toggle's enabled flag: for example,
                // a scan toggle disabled while waiting for the station shows realTimeBusyGif.
                realTimeBusyGif.Visibility = RealTimePanelModel.ScanCheckBoxEnabled
                    ? Visibility.Collapsed
                    : Visibility.Visible;
                arwBusyGif.Visibility = RealTimePanelModel.AntiRansomwareCheckBoxEnabled
                    ? Visibility.Collapsed
                    : Visibility.Visible;
                webprotectionBusyGif.Visibility = RealTimePanelModel.WebCheckBoxEnabled
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            });
        }

        /// <summary>
        /// Uses synchronous Invoke, so the controller's thread waits until the notification is
        /// built from RealTimeControler.ScanedItem.
        /// </summary>
        internal void RealtimeInfectionReceived(object sender, System.EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                UpdateControlsByStationStatus();
                // Controls are refreshed first; the notification, sound and quarantine refresh are
                // skipped in game mode, and also when no main window exists.
                if (MainWindow.Instance()?.Model.GameMode??true) return;

                QuarantineControler.RequestList();

                // Play a sound
                SoundsManager.Instance.PlaySuccess();


                var threat = RealTimeControler.ScanedItem;

                var info = "";

                // Quarantined and Moved items get the moved-to-quarantine text; every other status
                // gets the deleted text.
                if (threat.Status == StatusType.Quarantined || threat.Status == StatusType.Moved)
                    info = string.Format(ElreRo.Language.Resources.WeHaveMovedToQuar, Path.GetFileName(threat.Path),
                        threat.ThreatType.TranslateToLow());
                else
                    info = string.Format(ElreRo.Language.Resources.WeHaveDeletedPath, Path.GetFileName(threat.Path),
                        threat.ThreatType.TranslateToLow());

                var notification = new NotificationMsg
                {
                    NotificationStatus = NotificationStatus.Success,
                    Description = info,
                    ExtraProps = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {ElreRo.Language.Resources.Type, threat.Type.Translate()},
                        {ElreRo.Language.Resources.Location, threat.Path},
                        {ElreRo.Language.Resources.ThreatName, threat.ThreatName},
                        {ElreRo.Language.Resources.Status, threat.Status.Translate()}
                    },
                    Btn2Action = () =>
                    {
                        // Refreshes the quarantine list before switching to the settings
                        // quarantine tab, so the tab shows the item that was just moved.
                        QuarantineControler.RequestList();

                        Dispatcher.InvokeAsync(() =>
                        {
                            MainWindow.Instance().SettingsTab.IsSelected = true;
                            SettingsScreen.Instance.QuarantineTabItem.IsSelected = true;
                            MainWindow.Instance()?.BringToFront();
                        });
                    },
                    Btn2Title = ElreRo.Language.Resources.OpenQuarantine
                };

                // The Open Quarantine button makes sense only when the file went to quarantine, so
                // it is removed for deleted items.
                if (!threat.Status.Equals(StatusType.Quarantined) && !threat.Status.Equals(StatusType.Moved))
                {
                    notification.Btn2Action = null;
                    notification.Btn2Title = string.Empty;
                }

                NotificationWindowPool.Instance.Open(notification);
            });
        }

        /// <summary>
        ///     Received status (enabled/disabled with arw-enabled/disabled)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void RealtimeInfoReceived(object sender, System.EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                UpdateControlsByStationStatus();

                // Station replies are mirrored only when no pause is stored and the reply's change
                // hash matches the settings' RealTimeScanChangeHash. A reply carrying a different
                // hash leaves the toggles as the user set them.
                if (DataBaseControler.SettingsModel.RealTimePausedTill == null &&
                    RealTimeControler.RealTimeResponse.RealtimeChangeHash == DataBaseControler.SettingsModel.RealTimeScanChangeHash)
                {
                    RealTimePanelModel.ScanCheckBoxChecked = RealTimeControler.RealTimeResponse.Started;
                    RealTimePanelModel.AntiRansomwareChecked = RealTimeControler.RealTimeResponse.Arw;
                }
            });
        }

        /// <summary>
        /// Toggles are clickable only in a settled state (Started or Stoped); any other status
        /// keeps them locked behind the busy gif.
        /// </summary>
        private void UpdateControlsByStationStatus()
        {
            // For example, Started or Stoped enables both toggles; any other status, such as one
            // reported while the station changes state, disables them and shows their busy gifs.
            var allowed = new[] {StationStatus.Started, StationStatus.Stoped};
            RealTimePanelModel.ScanCheckBoxEnabled = allowed.Contains(RealTimeControler.StationStatus);
            RealTimePanelModel.AntiRansomwareCheckBoxEnabled = allowed.Contains(RealTimeControler.StationStatus);
            ShowHideLoadingGif();
        }

        /// <summary>
        ///     Received status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void StartedReceived(object sender, System.EventArgs e)
        {
            // Web status arriving before the first settings change is dropped.
            if (!_webProtectionInitialized) return;

            Dispatcher.InvokeAsync(() =>
            {
                // Statuses other than Started or Stoped leave the checkbox unchanged.
                if (WebControler.StationStatus == StationStatus.Stoped)
                {
                    RealTimePanelModel.WebCheckBoxChecked = false;
                    return;
                }

                if (WebControler.StationStatus == StationStatus.Started)
                    RealTimePanelModel.WebCheckBoxChecked = true;
            });
        }

        /// <summary>
        /// Unlocks the web toggle once the web station reports a settled status; the checked state
        /// itself is set by StartedReceived.
        /// </summary>
        internal void WebReceivedEnvelope(object sender, System.EventArgs e)
        {
            if (!_webProtectionInitialized) return;

            Dispatcher.InvokeAsync(() =>
            {
                var allowed = new[] {StationStatus.Started, StationStatus.Stoped};
                RealTimePanelModel.WebCheckBoxEnabled = allowed.Contains(WebControler.StationStatus);
                ShowHideLoadingGif();
            });
        }

        private async void StartScan_Checked(object sender, RoutedEventArgs e)
        {
            // Switching on without premium waits one checkbox animation, for example 0.3 s gives
            // 300 ms, and then unchecks the toggle on the dispatcher. The stored setting is not
            // changed.
            if (RealTimePanelModel.ScanCheckBoxChecked && !CheckPremiumFeature())
            {
                await Task.Run(() =>
                {
                    Thread.Sleep((int)(1000 * CcCheckBox.AnimationDuration));

                    Dispatcher.InvokeAsync(() => RealTimePanelModel.ScanCheckBoxChecked = false);
                });
                return;
            }

            // The toggle stays locked behind its gif until UpdateControlsByStationStatus sees a
            // settled station status.
            RealTimePanelModel.ScanCheckBoxEnabled = false;
            ShowHideLoadingGif();

            // A stored pause is cleared only when the scan setting actually flips, so re-asserting
            // the same value keeps the pause.
            if (DataBaseControler.SettingsModel.RealTimeScanEnabled != RealTimePanelModel.ScanCheckBoxChecked)
                DataBaseControler.SettingsModel.RealTimePausedTill = null;

            DataBaseControler.SettingsModel.RealTimeScanEnabled = RealTimePanelModel.ScanCheckBoxChecked;
        }

        private async void AntiRansomWare_Checked(object sender, RoutedEventArgs e)
        {
            // Returns when the model already matches the stored setting, for example after
            // SettingsModelChanged or the revert below sets the checkbox, so those writes don't
            // loop back into settings.
            if (DataBaseControler.SettingsModel.AntiRansomwareEnabled == RealTimePanelModel.AntiRansomwareChecked) return;

            if (RealTimePanelModel.AntiRansomwareChecked && !CheckPremiumFeature())
            {
                await Task.Run(() =>
                {
                    Thread.Sleep((int)(1000 * CcCheckBox.AnimationDuration));
                    Dispatcher.InvokeAsync(() =>
                    {
                        RealTimePanelModel.AntiRansomwareChecked = false;
                        DataBaseControler.SettingsModel.AntiRansomwareEnabled =
                            RealTimePanelModel.AntiRansomwareChecked;
                    });
                });

                return;
            }

            if (RealTimePanelModel.AntiRansomwareChecked)
            {
                // Error test
                if (!DataBaseControler.SettingsModel.ProtectedPaths.Any())
                {
                    RealTimePanelModel.AntiRansomwareChecked = false;
                    MainWindow.Instance().OpenArwSettings();
                }
                else
                {
                    DataBaseControler.SettingsModel.AntiRansomwareEnabled =
                        RealTimePanelModel.AntiRansomwareChecked;
                }
            }
            else
            {
                // Only switching off locks the toggle; switching on with protected paths saves the
                // setting and leaves the toggle enabled.
                RealTimePanelModel.AntiRansomwareCheckBoxEnabled = false;
                DataBaseControler.SettingsModel.AntiRansomwareEnabled = RealTimePanelModel.AntiRansomwareChecked;
                ShowHideLoadingGif();
            }
        }

        /// <summary>
        /// Returns true with premium. Otherwise it shows the premium popup with a no-op close
        /// action and returns false, leaving the caller to revert its toggle.
        /// </summary>
        private bool CheckPremiumFeature()
        {
            if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
            {
                var model = PopUpHelper.GetPremiumPopup4Feature();
                model.CloseAction = () => { };
                MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(model));
                return false;
            }

            return true;
        }

        private async void Web_Checked(object sender, RoutedEventArgs e)
        {
            if (RealTimePanelModel.WebCheckBoxChecked && !CheckPremiumFeature())
            {
                await Task.Run(() =>
                {
                    Thread.Sleep((int)(1000 * CcCheckBox.AnimationDuration));

                    Dispatcher.InvokeAsync(() => RealTimePanelModel.WebCheckBoxChecked = false);
                });
                return;
            }

            // The web toggle stays disabled until WebReceivedEnvelope reports Started or Stoped
            // from the web station.
            RealTimePanelModel.WebCheckBoxEnabled = false;
            ShowHideLoadingGif();

            DataBaseControler.SettingsModel.WebProtectionEnabled = RealTimePanelModel.WebCheckBoxChecked;
        }
    }
}

/*
 * Shows the application update state in settings and handles manual and scheduled update checks.
 * CheckForAppUpdate_Click locks the button and asks AppUpdateControler for a check. The
 * controller's availability, progress and status events come back on the handlers, which update
 * the UI through the dispatcher. When a newer version is found, the user can install now, postpone
 * it through a one-shot timer that repeats the check, or dismiss it. Game mode defers the prompt
 * by 15 minutes.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using ElreRo.Common.Comunication;
using ElreRo.Common.Helpers;
using ElreRo.Common.SystemInfo;
using ElreRo.Controllers;
using ElreRo.Windows;
using Timer = System.Timers.Timer;

#endregion

namespace ElreRo.UserControls.Panels
{
    /// <summary>
    ///     Interaction logic for SettingsAppUpdatePanel.xaml
    /// </summary>
    public partial class SettingsAppUpdatePanel : UserControl
    {
        public SettingsAppUpdatePanel()
        {
            InitializeComponent();
            checkForUpdateBtn.MouseUp += (s, e) => CheckForAppUpdate_Click();

            // The DataContext is set from the settings model on the first settings arrival, not
            // here, because the settings may not be loaded yet.
            DataBaseControler.SettingsReceived += SettingsModelUpdated;

            AppUpdateControler.UpdateAvailableReceived += AppUpdateAvailableReceived;
            AppUpdateControler.ProgressReceived += AppUpdateProgressReceived;
            AppUpdateControler.InfoReceived += AppUpdateInfoReceived;
            IsVisibleChanged += SettingsAppUpdatePanel_IsVisibleChanged;

            // The timer fires once per start, on a pool thread, so CheckForAppUpdate_Click, which
            // changes UI elements, runs on the dispatcher. It starts only after a postpone or a
            // game-mode deferral.
            _appUpdateTimer = new Timer { AutoReset = false };
            _appUpdateTimer.Elapsed += (s, e) => { Dispatcher.InvokeAsync(CheckForAppUpdate_Click); };

            // Instance keeps the most recently constructed panel so that other code can trigger a
            // check through it.
            Instance = this;
        }

        /// <summary>
        /// Each time the panel becomes visible, any earlier success icon or result text is replaced
        /// by the current version line.
        /// </summary>
        private void SettingsAppUpdatePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool) e.NewValue)
            {
                AppUpdateSucessIcon.Visibility = Visibility.Hidden;
                AppUpdateDescription.Text = string.Format(ElreRo.Language.Resources.YouAreUsingCCVersion,
                    SystemData.GetAppVersion(3));
            }
        }

        public void SettingsModelUpdated(object sender, EventArgs eventArgs)
        {
            // Sets the DataContext only once; later settings notifications leave the existing
            // binding in place.
            Dispatcher.InvokeAsync(() =>
            {
                if (DataContext == null)
                    DataContext = DataBaseControler.SettingsModel;
            });
        }

        internal void AppUpdateAvailableReceived(object sender, EventArgs e)
        {
            // Stops any pending postponed check first, so a new offer does not leave a second
            // timer-driven check queued.
            if (VersionComparrer.Compare(AppUpdateControler.AppUpdateModel.Version, SystemData.GetAppVersion()))
            {
                _appUpdateTimer.Stop();

                Dispatcher.InvokeAsync(() =>
                {
                    if (MainWindow.Instance()?.Model.GameMode ?? true)
                    {
                        // In game mode, or with no main window, the prompt is deferred: 15 * 60 *
                        // 1000 = 900000 ms, after which the timer runs a fresh check.
                        _appUpdateTimer.Interval = 15 * 60 * 1000;
                        _appUpdateTimer.Start();
                        return;
                    }

                    AppUpdateSucessIcon.Visibility = Visibility.Hidden;
                    AppUpdateDescription.Text = ElreRo.Language.Resources.UpdateAvailable;

                    MainWindow.Instance()?.BringToFront();

                    MainWindow.Instance()?.OpenSettingsScreenUpdatePanel();
                    
                    MainWindow.Instance()?.ShowPopUpPanel(
                        new AppUpdatePopUpPanel(AppUpdateControler.AppUpdateModel, minutes =>
                        {
                            // The popup returns minutes: 0 or less installs now, more than 1000
                            // dismisses without rescheduling, and anything else postpones, for
                            // example 30 gives 1800000 ms before the next check.
                            switch (minutes)
                            {
                                case var _ when minutes <= 0:
                                    AppUpdateControler.StartUpdate();
                                    break;
                                case var _ when minutes > 1000:
                                    break;
                                default:
                                    _appUpdateTimer.Interval = minutes.Value * 60 * 1000;
                                    _appUpdateTimer.Start();
                                    break;
                            }
                        }));
                });
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    AppUpdateSucessIcon.Visibility = Visibility.Visible;

                    // A manual check reports that the newest version is installed; an automatic
                    // one just restates the current version.
                    if (_appUpdateCheckPressed)
                        AppUpdateDescription.Text = ElreRo.Language.Resources.YouAreUsingNewestVersion;
                    else
                        AppUpdateDescription.Text = string.Format(ElreRo.Language.Resources.YouAreUsingCCVersion,
                            SystemData.GetAppVersion(3));
                });
            }

            // Runs after either branch, so the button, title and spinner are restored whether or
            // not an update was found.
            Dispatcher.InvokeAsync(() =>
            {
                _appUpdateCheckPressed = false;
                checkForUpdateBtn.IsEnabled = true;
                checkForUpdateBtn.Text = ElreRo.Language.Resources.CheckForUpdates;
                mainTitle.Text = ElreRo.Language.Resources.ApplicationUpdate;
                UpdateIcon.Visibility = Visibility.Hidden;
            });
        }

        internal void AppUpdateProgressReceived(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                AppUpdateSucessIcon.Visibility = Visibility.Hidden;

                var progress = AppUpdateControler.Progress;

                // The description shows the controller's progress value unscaled; the bar below
                // uses the value times 100.
                AppUpdateDescription.Text = string.Format(ElreRo.Language.Resources.DownloadingUpdate, progress);

                // Scaled locally, so the controller's value stays as received.
                progress *= 100;

                // The bar only moves forward. For example, a progress of 0.42 becomes 42 and is
                // applied only if the bar is below 42, so an older, smaller value arriving late is
                // ignored.
                if (AppUpdateProgressbar.Value < progress)
                {
                    AppUpdateProgressbar.Value = progress;
                    AppUpdateProgressbar.Visibility = Visibility.Visible;
                }
            });
        }

        internal void AppUpdateInfoReceived(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                AppUpdateProgressbar.Visibility = AppUpdateControler.StationStatus == StationStatus.Stoped
                    ? Visibility.Collapsed
                    : Visibility.Visible;

                // Stoped after an update means the installer has taken over; the app shows
                // restarting and stops itself.
                if (AppUpdateControler.StationStatus == StationStatus.Stoped)
                {
                    AppUpdateSucessIcon.Visibility = Visibility.Hidden;
                    AppUpdateDescription.Text = ElreRo.Language.Resources.Restarting;
                    AppUpdateProgressbar.Value = 0;
                    MainWindow.Instance()?.Stop("");
                }
            });
        }

        #region private vars

        /// <summary>
        /// Set by a check request and cleared after the availability reply, which uses it to choose
        /// the result text.
        /// </summary>
        private bool _appUpdateCheckPressed;
        /// <summary>
        /// Created with AutoReset off, so each Start gives at most one extra check; the interval is
        /// set right before each Start.
        /// </summary>
        private Timer _appUpdateTimer;
        public static SettingsAppUpdatePanel Instance;

        /// <summary>
        /// Can run from a mouse click or from the postpone timer. Either way it sets
        /// _appUpdateCheckPressed, so the reply reports the newest-version text when no update is
        /// found.
        /// </summary>
        public void CheckForAppUpdate_Click()
        {
            UpdateIcon.Visibility = Visibility.Visible;

            checkForUpdateBtn.IsEnabled = false;
            checkForUpdateBtn.Text = ElreRo.Language.Resources.Cancel;
            mainTitle.Text = ElreRo.Language.Resources.Analyzing;

            _appUpdateCheckPressed = true;
            AppUpdateControler.CheckForAppUpdate();
        }

        #endregion
    }
}

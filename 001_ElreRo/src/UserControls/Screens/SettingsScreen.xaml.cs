/*
 * Hosts the settings tabs and sends edits back through DataBaseControler after a one-second pause.
 * The screen starts disabled and is enabled once SettingsReceived delivers a model and the main
 * window exists. The first delivery also subscribes Model_PropertyChanged. Each property change
 * bumps UnsaveChanges, may fire the fast-settings event, and restarts the save timer. The restart
 * is skipped when the model hash matches the one recorded at the last receive, or while a save or
 * an apply is in progress. On expiry the timer passes the model to RequestSettings, and the next
 * SettingsModelUpdated records the new hash.
 */
using ElreRo.Common;
using ElreRo.Controllers;
using ElreRo.Windows;
using System;
using System.Windows.Controls;

namespace ElreRo.UserControls.Screens
{
    public partial class SettingsScreen
    {
        /// <summary>
        /// Set by the constructor to the most recently created screen, so other code can reach
        /// OpenARW and OpenUpdate.
        /// </summary>
        public static SettingsScreen Instance;

        /// <summary>
        /// Hash of the model as last received; an edit that brings the hash back to this value
        /// schedules no save.
        /// </summary>
        private int LastSettingsHash;
        /// <summary>
        /// Set while a save is pending and while a received model is being applied, so property
        /// changes raised then do not schedule another save.
        /// </summary>
        private bool savingChanges = false;

        /// <summary>
        /// Ensures the PropertyChanged handler is subscribed once, so later receives do not add
        /// duplicate handlers.
        /// </summary>
        private bool _firstModelReceive = true;

        // This timer is used when user in Settings page mode,
        // It waits for user to changes the settings and starts to save them to server
        System.Timers.Timer _settingsChangedTimer;

        public SettingsScreen()
        {
            _settingsChangedTimer = new System.Timers.Timer();
            _settingsChangedTimer.Interval = 1000;
            _settingsChangedTimer.AutoReset = false;
            _settingsChangedTimer.Elapsed += _settingsChangedTimer_Tick;

            InitializeComponent();
            this.IsEnabled = false;

            DataBaseControler.SettingsReceived += SettingsModelUpdated;
            Instance = this;
        }



        public void OpenARW()
        {
            ArwTab.IsSelected = true;
        }

        public void OpenUpdate()
        {
            VirusUpdatesTab.IsSelected = true;
        }

        private void _settingsChangedTimer_Tick(object sender, EventArgs e)
        {
            TryCatch.Exec(() =>
            {
                this.Dispatcher.InvokeAsync(() =>
                {
                    // The flag is set through the dispatcher, so it may take effect after
                    // RequestSettings below has already been called.
                    savingChanges = true;
                });

                DataBaseControler.RequestSettings(DataBaseControler.SettingsModel);
            });
        }

        public void SettingsModelUpdated(object sender, EventArgs eventArgs)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                LastSettingsHash = DataBaseControler.SettingsModel.GetHashCode();

                if (_firstModelReceive)
                {
                    _firstModelReceive = false;
                    DataBaseControler.SettingsModel.EnableNotification = true;

                    // after settingsModel updated we subscribe to controls changed handler
                    DataBaseControler.SettingsModel.PropertyChanged += Model_PropertyChanged;
                }
                savingChanges = true;

                if (DataBaseControler.SettingsModel.SendAnonymousInfo.HasValue)
                {
                    AppCenterHelper.Enable(DataBaseControler.SettingsModel.SendAnonymousInfo.Value);
                }
                SoundsManager.Instance.SetEnabled(!DataBaseControler.SettingsModel.SoundsOff && !DataBaseControler.SettingsModel.GameMode);
                var mainWindow = MainWindow.Instance();
                if (mainWindow == null)
                {
                    // Without a main window this returns early, leaving savingChanges true and the
                    // screen disabled.
                    return;
                }
                mainWindow.Model.GameMode = DataBaseControler.SettingsModel.GameMode;
                savingChanges = false;

                this.IsEnabled = true;
            });
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                //for UnsaveChanges used to know that there is at least PropertyChange happened
                if (e?.PropertyName != nameof(DataBaseControler.SettingsModel.UnsaveChanges))
                {
                    // Skipping the counter's own property keeps this increment from counting
                    // itself again if it raises PropertyChanged.
                    DataBaseControler.SettingsModel.UnsaveChanges++;
                }

                if (e?.PropertyName != nameof(DataBaseControler.SettingsModel.GameMode))
                {
                    // A GameMode change alone does not fire the fast-settings event.
                    DataBaseControler.FireFastSettingsChanged();
                }

                // When the current hash equals the one recorded at the last receive, no save is
                // scheduled.
                if (LastSettingsHash.Equals(DataBaseControler.SettingsModel.GetHashCode()))
                {
                    return;
                }
                if (savingChanges)
                {
                    return;
                }
                // Restarting debounces rapid edits into one save a second after the last change.
                _settingsChangedTimer.Stop();
                _settingsChangedTimer.Start();
            });
        }

    }
}

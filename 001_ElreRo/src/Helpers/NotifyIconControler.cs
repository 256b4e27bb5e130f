/*
 * Puts the application icon in the Windows notification area and drives it. A right mouse button
 * release opens a WPF context menu, and a double-click brings the main window to the front. The
 * menu is built once by CreateContextMenu and cached in _contextMenu. On each later open,
 * GetContextMenu refreshes the game-mode and real-time items, which it finds by their Tag strings.
 * While the main window or its controller is missing, or the controller is restarting or stopping,
 * an empty menu is shown instead. Menu actions call into MainWindow, the settings screens and
 * DataBaseControler.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Controllers;
using ElreRo.Extensions;
using ElreRo.Language;
using ElreRo.UserControls.Panels;
using ElreRo.UserControls.Screens;
using ElreRo.Windows;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using NotifyIcon = System.Windows.Forms.NotifyIcon;

namespace ElreRo.Helpers
{
    class NotifyIconControler
    {
        public NotifyIcon NotifyIcon;
        /// <summary>
        /// Win32 call used after the menu opens to give the menu's own window the foreground; it
        /// receives IntPtr.Zero if that window could not be found.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Lazily created by GetContextMenu and then reused, so its items keep their state between
        /// openings.
        /// </summary>
        public ContextMenu _contextMenu { get; private set; }

        public NotifyIconControler()
        {
            this.InitNotificationItem();
        }

        void InitNotificationItem()
        {
            this.NotifyIcon = new System.Windows.Forms.NotifyIcon();
            // MouseUp fires for every button; notifyIcon_Click ignores all but the right button.
            this.NotifyIcon.MouseUp += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_Click);
            this.NotifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // Pack URI to logo.ico compiled as a resource into the ElreRo assembly; the stream is
            // handed directly to the Icon constructor.
            Stream iconStream = Application.GetResourceStream(new System.Uri("pack://application:,,,/ElreRo;component/Images/logo.ico")).Stream;
            this.NotifyIcon.Icon = new System.Drawing.Icon(iconStream);
            this.NotifyIcon.Visible = true;
        }

        void notifyIcon_Click(object sender, MouseEventArgs e)
        {
            // Only a right-button release opens the menu; left clicks do nothing here, and
            // double-clicks go to notifyIcon_DoubleClick.
            if (e.Button != MouseButtons.Right)
                return;

            var contextMenu = GetContextMenu();
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.IsOpen = true;
            IntPtr hWnd = IntPtr.Zero;
            // The popup's HwndSource exists only once IsOpen has been set, which is why the handle
            // is looked up after opening.
            var hwndSource = PresentationSource.FromVisual(contextMenu) as HwndSource;
            if (hwndSource != null)
            {
                hWnd = hwndSource.Handle;
            }
            SetForegroundWindow(hWnd);
        }

        public void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // Does nothing when MainWindow.Instance() returns null.
            MainWindow.Instance()?.BringToFront();
        }

        private ContextMenu GetContextMenu()
        {
            MainWindow mw = MainWindow.Instance();
            // The throwaway empty menu leaves the cached menu untouched during shutdown or
            // restart, so none of its actions can run then.
            if (mw == null || mw.Controller == null || mw.Controller.Restarting || mw.Controller.Stopping)
                return new ContextMenu();

            if (_contextMenu == null)
            {
                _contextMenu = CreateContextMenu();
            }

            SettingsModel settings = DataBaseControler.SettingsModel;
            foreach (MenuItem item in _contextMenu.Items)
            {
                // The interpolation turns a null Tag into an empty string, so items without a Tag
                // never match and Equals never gets null.
                if (Resources.GameMode.Equals($"{item.Tag}"))
                {
                    item.IsChecked = settings.GameMode;
                    // The header is rebuilt because GameMode can change outside this menu, for
                    // example from the main window.
                    item.Header = Resources.GameMode + " " + (settings.GameMode ? Resources.ON : Resources.OFF);
                }
                else if (Resources.DisableRealtimeScaner.Equals($"{item.Tag}"))
                {
                    // Pausing is disabled when real-time scanning is off in settings. Otherwise it
                    // is enabled only while the station reports Started.
                    if (!settings.RealTimeScanEnabled)
                    {
                        item.IsEnabled = false;
                    }
                    else
                    {
                        item.IsEnabled = RealTimeControler.StationStatus == StationStatus.Started;
                    }
                }
            }
            return _contextMenu;
        }

        private ContextMenu CreateContextMenu()
        {
            // The same settings object is captured by the game-mode and exit lambdas below, so
            // they read and write its live values.
            var settings = DataBaseControler.SettingsModel;
            ContextMenu contextMenu = new ContextMenu
            {
                Items =
                {
                    GetMenuItem(Resources.OpenElreRo, () => notifyIcon_DoubleClick(null, null)),
                }
            };

            MenuItem realTimeMenuItem = new MenuItem
            {
                Header = Resources.DisableRealtimeScaner,
                IsEnabled = RealTimeControler.StationStatus == StationStatus.Started,
                Tag=Resources.DisableRealtimeScaner,
            };
            // Submenu values passed to PauseRealTime: 10 and 60 for the timed entries,
            // Int32.MaxValue for until restart and -1 for permanently.
            realTimeMenuItem.Items.Add(GetMenuItem(Resources._10Min, () => DataBaseControler.Instance.PauseRealTime(10)));
            realTimeMenuItem.Items.Add(GetMenuItem(Resources._1Hour, () => DataBaseControler.Instance.PauseRealTime(60)));
            realTimeMenuItem.Items.Add(GetMenuItem(Resources.UntilRestart, () => DataBaseControler.Instance.PauseRealTime(Int32.MaxValue)));
            realTimeMenuItem.Items.Add(GetMenuItem(Resources.Permanently, () => DataBaseControler.Instance.PauseRealTime(-1)));
            contextMenu.Items.Add(realTimeMenuItem);

            var gameModeMenuItem = GetMenuItem(Resources.GameMode + " " + (settings.GameMode ? Resources.ON : Resources.OFF), () =>
            {
                // Flips the stored setting and copies it to the main window's model; the header
                // and check mark are refreshed only on the next opening.
                settings.GameMode = !settings.GameMode;
                MainWindow.Instance().Model.GameMode = settings.GameMode;
            });
            // GetMenuItem sets only the header, which includes ON/OFF and so changes; the Tag
            // stays a stable key.
            gameModeMenuItem.Tag = Resources.GameMode;
            gameModeMenuItem.IsChecked = settings.GameMode;
            contextMenu.Items.Add(gameModeMenuItem);
            contextMenu.Items.Add(GetMenuItem(Resources.Quarantine, () =>
            {
                // The outer settings tab is selected before the inner quarantine tab so that the
                // inner one becomes visible.
                MainWindow.Instance().SettingsTab.IsSelected = true;
                SettingsScreen.Instance.QuarantineTabItem.IsSelected = true;
                MainWindow.Instance().BringToFront();
            }));

            var updateMenu = new MenuItem
            {
                Header = Resources.Update,
            };
            updateMenu.Items.Add(GetMenuItem(Resources.Program, () =>
            {
                MainWindow.Instance().SettingsTab.IsSelected = true;
                SettingsScreen.Instance.VirusUpdatesTab.IsSelected = true;
                // Runs the same handler as the panel's update button, after switching to the tab
                // that hosts it.
                SettingsAppUpdatePanel.Instance.CheckForAppUpdate_Click();
                MainWindow.Instance().BringToFront();
            }));

            updateMenu.Items.Add(GetMenuItem(Resources.VirusDefinitions, () =>
            {
                MainWindow.Instance().SettingsTab.IsSelected = true;
                SettingsScreen.Instance.VirusUpdatesTab.IsSelected = true;
                SettingsVirusUpdatePanel.Instance.DefUpdateBtn_Click();
                MainWindow.Instance().BringToFront();
            }));

            contextMenu.Items.Add(updateMenu);

            contextMenu.Items.Add(GetMenuItem(Resources.Subscription, () =>
            {
                MainWindow.Instance().BringToFront();
                MainWindow.Instance().ShowUpgrateTopremiumScreen(null);
                UpgradeToPremiumScreen.Instance.ShowSubscribe();
            }));

            contextMenu.Items.Add(GetMenuItem(Resources.AboutElreRo, () =>
            {
                MainWindow.Instance().BringToFront();
                MainWindow.Instance().ShowPopUpPanel(new AboutPanel(), null);
            }));

            // Exit asks first: it opens a confirmation notification, and only its second button
            // stops the application.
            contextMenu.Items.Add(GetMenuItem(Resources.Exit, () =>
            {
                var desc = Resources.ClickExitToExit;
                if (settings.RealTimeScanEnabled)
                {
                    // With real-time scanning on, a warning is placed above the default text,
                    // separated by a blank line.
                    desc = Resources.ExitTextRealTimeOn + Environment.NewLine+ Environment.NewLine+desc;
                }

                var msg = new NotificationMsg
                {
                    NotificationStatus = NotificationStatus.None,
                    Text = Resources.ExitTitle,
                    Description = desc,
                    Width = 450,
                    HideTurnOffNotificationsCheckBox = true,
                    CloseTitle = Resources.Cancel,
                    Btn2Action = () =>
                    {
                        MainWindow.Instance().NavigationBtn.Text = Resources.BelvoRiaIsClosing;
                        // Stopping is set before Stop, so any menu opened from now on takes the
                        // empty-menu path in GetContextMenu.
                        MainWindow.Instance().Controller.Stopping = true;
                        MainWindow.Instance().Stop(Resources.Stopping);
                        MainWindow.Instance().Controller.Restarting = false;
                    },
                    Btn2Title = Resources.Exit
                };

                NotificationWindowPool.Instance.Open(msg);
            }));
            return contextMenu;
        }

        /// <summary>
        /// Wraps an action as a click handler; a null action gives an item that does nothing when
        /// clicked.
        /// </summary>
        private MenuItem GetMenuItem(string header, Action clicked)
        {
            MenuItem menuItem = new MenuItem
            {
                Header = header
            };
            menuItem.Click += (s, e) =>
            {
                clicked?.Invoke();
            };
            return menuItem;
        }
    }
}

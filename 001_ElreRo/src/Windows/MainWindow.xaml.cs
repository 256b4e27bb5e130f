/*
 * Drives the application's main window: a tab control whose headers are hidden and switched only
 * from code, a pop-up layer faded in and out over it, header buttons that follow the current
 * settings, and a tray icon, since closing a visible window only minimizes it. The constructor
 * queues Init, which builds the controller and reveals the main panel, so Controller is null until
 * that queued work runs. Timer ticks, database controller events and the disk-space check can
 * arrive off the UI thread, so their UI work is marshalled through Dispatcher.InvokeAsync. Tab
 * changes update the header, prepare the chosen screen and trigger a one-time disk-space check.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ElreRo.Comunication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElreRo.Common;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Common.Extensions;
using ElreRo.Common.Helpers;
using ElreRo.Controllers;
using ElreRo.Extensions;
using ElreRo.Helpers;
using ElreRo.Language;
using ElreRo.UserControls.Controls;
using ElreRo.UserControls.Panels;
using ElreRo.UserControls.Screens;
using Timer = System.Timers.Timer;

namespace ElreRo.Windows
{
    public partial class MainWindow
    {
        #region Public

        /// <summary>
        /// Assigned inside Init on the dispatcher. OnClosing tests it for null, while Stop,
        /// RestartPC and ServiceHealth_Stopped use it directly.
        /// </summary>
        internal MainWinControler Controller;
        public  MainWinModel      Model = new MainWinModel();
        /// <summary>
        /// Ticks every 30 seconds on a thread-pool thread and re-applies the fixed window size each
        /// time.
        /// </summary>
        private Timer _periodicTimer;

        /// <summary>
        /// Holds the tray icon, which OnStateChanged shows in both window states and OnClosed hides
        /// and disposes.
        /// </summary>
        private NotifyIconControler _notifyIconControler;
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            // These three header buttons get lambdas that drop the event arguments, so their
            // handlers take no parameters.
            BuyBtn.MouseUp += (s, e) => BuySupportBtn_MouseUp();
            RequestTrialBtn.MouseUp += (s, e) => RequestTrialBtn_MouseUp();
            SupportBtn.MouseUp += (s, e) => SupportBtn_MouseUp();
            // Init only queues work on the dispatcher, so the controller and panel setup run after
            // this constructor has returned.
            Task.Run(Init);
            InitPeriodicTask();
            // These events may be raised off the UI thread, so both handlers route their UI
            // changes through the dispatcher.
            DataBaseControler.SettingsReceived += SettingsModelUpdated;
            DataBaseControler.TrialExpired     += TrialExpired;
            // lastLeft only records that the window has moved at least once. Once it has a value,
            // OnStateChanged and BringToFront no longer re-centre the window.
            LocationChanged += (s, e) =>
            {
                lastLeft = Left;
            };
            // The text is cleared first, so the next line always collapses the health label until
            // ServiceHealth_Stopped makes it visible.
            ServiceHealth.Text = string.Empty;
            ServiceHealth.Visibility = string.IsNullOrEmpty(ServiceHealth.Text) ? Visibility.Collapsed : Visibility.Visible;
        }
        private void InitPeriodicTask()
        {
            _periodicTimer          = new System.Timers.Timer();
            _periodicTimer.Interval = 30000;
            _periodicTimer.Elapsed += PeriodicTask_Elapsed;
            _periodicTimer.AutoReset = true;
            _periodicTimer.Start();
            // Called once directly with null arguments so the size applies at once instead of
            // after the first 30-second tick. The handler reads neither argument.
            PeriodicTask_Elapsed(null, null);
        }
        private void PeriodicTask_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a pool thread, so the resize is queued to the UI thread. Any size
            // the user sets is replaced with 960 by 621 on the next tick.
            this.Dispatcher.InvokeAsync(() =>
            {
                Width  = 960;
                Height = 621;
            });
        }
        /// <summary>
        /// Casts the application's main window to this type. The cast throws if the main window is
        /// some other window type.
        /// </summary>
        public static MainWindow Instance()
        {
            return (MainWindow) System.Windows.Application.Current.MainWindow;
        }

        /// <summary>
        /// Started through Task.Run, so it immediately hands its work to the dispatcher, because
        /// creating the controller and touching controls needs the UI thread.
        /// </summary>
        private void Init()
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                TryCatch.Exec(() =>
                              {
                                  Controller = new MainWinControler(this);

                                  // With every header collapsed, tabs change only through
                                  // IsSelected calls in this class and the custom header buttons.
                                  HideHeaders();
                                  MainTabControl.SelectionChanged += MainTabControl_SelectionChanged;
                                  MainPanel.Visibility            =  Visibility.Visible;
                                  mainBusyGif.Visibility          = Visibility.Collapsed;
                              });
            });
        }

        /// <summary>
        /// Set on the first handled tab change so the disk-space check runs once per window.
        /// </summary>
        private bool diskSpaceChecked = false;
        private double? lastLeft;
        private void ShowNeedMoreDiskSpaceNotification()
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                ShowPopUpPanel(new PopUpPanel(PopUpHelper.GetNeedMoreDiskSpacePopUp()));
            });
        }       
        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors inside the screens. Comparing
            // OriginalSource keeps only the main tab control's own changes.
            if (MainTabControl != e.OriginalSource) return;
            popUpPanelContainer.Visibility = Visibility.Collapsed;
            dragOverPanel.Visibility       = Visibility.Collapsed;
            ShowProperHeaderButtons();
            // The dashboard shows the logo. Every other tab shows the back control, which
            // NavigationBtn_MouseUp handles.
            if (MainTabItem == MainTabControl.SelectedItem)
            {
                logoCanvas.Visibility = Visibility.Visible;
                backCanvas.Visibility = Visibility.Collapsed;
                CheckForPremiemJustBrought();
            }
            else
            {
                logoCanvas.Visibility = Visibility.Collapsed;
                backCanvas.Visibility = Visibility.Visible;
                if (OnDemandScanTabItem == MainTabControl.SelectedItem)
                {
                    OnDemandScreen.Instance.PrepareForDisplay();
                }
                if (UpgradeToPremiumTab == MainTabControl.SelectedItem)
                {
                    UpgradeToPremiumScreen.Instance.PrepareForDisplay();
                }
            }
            // The navigation label copies the selected tab's header; a null header interpolates to
            // an empty string.
            NavigationBtn.Text = $"{((TabItem) MainTabControl.SelectedItem).Header}";
            // The flag is set before the task starts, so further tab changes never start a second
            // check, even while the first is still running.
            if (!diskSpaceChecked)
            {
                diskSpaceChecked = true;
                Task.Run(HandleAvailbleSpaceCheck);
            }
        }

        private async void HandleAvailbleSpaceCheck()
        {
            if (!FileUtil.IsEnoughtDiskSpace())
            {
                // Polls every 100 ms, with no upper bound, until the service client reports ready,
                // and only then shows the low-disk pop-up.
                while (!GUIServiceClient.Ready)
                {
                    await Task.Delay(100);
                }
                ShowNeedMoreDiskSpaceNotification();
            }
        }      

        private void HideHeaders()
        {
            MainTabItem.Visibility          = Visibility.Collapsed;
            OnDemandScanTabItem.Visibility  = Visibility.Collapsed;
            BigFilesTab.Visibility          = Visibility.Collapsed;
            DuplicatesTab.Visibility        = Visibility.Collapsed;
            SettingsTab.Visibility          = Visibility.Collapsed;
            UpgradeToPremiumTab.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows a stopped label, launches a new instance of the program through a hidden cmd
        /// "start", then ends this process.
        /// </summary>
        public void ServiceHealth_Stopped()
        {
            // A stop caused by the controller's own restart or stop is ignored, so those flows
            // don't relaunch the UI.
            if (Controller.Restarting || Controller.Stopping) return;
            this.Dispatcher.InvokeAsync(() =>
                                        {
                                            ServiceHealth.Text       = "Service Stopped";
                                            ServiceHealth.Visibility = Visibility.Visible;
                                        });
            // The empty quoted argument is start's window title, so the quoted /D working
            // directory and exe name are not taken as the title.
            var info = new ProcessStartInfo
                       {
                           Arguments   = "/C Start \"\" /D \"" + Constants.BasePath + "\" \"ElreRo.exe\" ",
                           WindowStyle = ProcessWindowStyle.Hidden,
                           CreateNoWindow = true,
                           FileName    = "cmd.exe"
                       };
            try
            {
                Process.Start(info);
            }
            catch (Exception e)
            {
                AppCenterHelper.TrackError(
                                           new ApplicationException(
                                                                    "MainWindow.ServiceHealth_Stopped can't restart UI ",
                                                                    e));
            }
            // Runs whether or not Process.Start succeeded. The label update above is only queued,
            // so it may never be drawn before the process ends.
            Process.GetCurrentProcess().Kill();
        }
        public void ServiceHealth_Started()
        {
            // Changes only the text; visibility stays as ServiceHealth_Stopped left it.
            this.Dispatcher.InvokeAsync(() => { ServiceHealth.Text = "Service Restarted"; });
        }
        /// <summary>
        /// When a pop-up is fully shown with content, it fades out first, and beforeShow plus the
        /// new fade-in run from its completion callback. Otherwise both run at once; for example,
        /// mid fade-in the opacity is below 1, so the content is replaced directly.
        /// </summary>
        public void ShowPopUpPanel(UserControl popUpPanelContent, Action beforeShow = null)
        {
            if ((popUpPanelContainer.Opacity == 1) && (popUpPanel.Content != null))
            {
                HidePopUpPanel(() =>
                {
                    beforeShow?.Invoke();
                    FadeInPopUp(popUpPanelContent);
                });
            }
            else
            {
                beforeShow?.Invoke();
                FadeInPopUp(popUpPanelContent);
            }
        }
        /// <summary>
        /// The panel takes the content's Width and Height, so unset sizes (NaN) leave the panel
        /// auto-sized. The container fades over 0.2 seconds.
        /// </summary>
        private void FadeInPopUp(UserControl popUpPanelContent)
        {
            popUpPanelContainer.Opacity = 0;
            popUpPanelContainer.Visibility = Visibility.Visible;
            popUpPanel.Content = popUpPanelContent;
            popUpPanel.Width   = popUpPanelContent.Width;
            popUpPanel.Height  = popUpPanelContent.Height;
            var fadeInAnimation = new System.Windows.Media.Animation.DoubleAnimation
                                  {
                                      From     = popUpPanelContainer.Opacity,
                                      To       = 1,
                                      Duration = new Duration(TimeSpan.FromSeconds(0.2))
                                  };
            popUpPanelContainer.BeginAnimation(OpacityProperty, fadeInAnimation);
            // Moves keyboard focus into the pop-up so that Escape key-up can reach
            // popUpPanelContainer_KeyUp and close it.
            popUpPanel.Focus();
        }
        public void HidePopUpPanel(Action callBack = null)
        {
            popUpPanelContainer.Opacity = 1;
            var fadeOutAnimation = new System.Windows.Media.Animation.DoubleAnimation
                                   {
                                       From     = popUpPanelContainer.Opacity,
                                       To       = 0,
                                       Duration = new Duration(TimeSpan.FromSeconds(0.2))
                                   };
            // The container is collapsed only once the fade ends, then callBack runs.
            // ShowPopUpPanel relies on this order to show the next pop-up after the old one is
            // gone.
            fadeOutAnimation.Completed += (s,e) =>
                                          {
                                              popUpPanelContainer.Visibility = Visibility.Collapsed;
                                              callBack?.Invoke();
                                          };
            popUpPanelContainer.BeginAnimation(OpacityProperty, fadeOutAnimation);
        }
        /// <summary>
        /// The ARW section is selected before the tab switch, then the window is raised.
        /// </summary>
        public void OpenArwSettings()
        {
            SettingsScreen.Instance.OpenARW();
            OpenSettingsScreen();
            BringToFront();
        }
        private void popUpPanelContainer_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
                HidePopUpPanel();
        }
        /// <summary>
        /// A null returnItem defaults to the current tab. If that tab is already the upgrade tab
        /// nothing happens, so the return target is never the upgrade screen itself.
        /// </summary>
        public  void ShowUpgrateTopremiumScreen(TabItem returnItem)
        {
            if (returnItem == null)
                returnItem = MainTabControl.SelectedItem as TabItem;
            if (returnItem != UpgradeToPremiumTab)
            {
                UpgradeToPremiumTab.IsSelected = true;
                // Selecting the tab has already raised SelectionChanged, which called
                // PrepareForDisplay, so it runs a second time here before the return screen is
                // set.
                UpgradeToPremiumScreen.Instance.PrepareForDisplay();
                UpgradeToPremiumScreen.Instance.SetReturnScreen(returnItem);
            }
        }
        public void ShowDashboard()
        {
            MainTabItem.IsSelected = true;
        }
        /// <summary>
        /// The window is restored and raised before the tab changes.
        /// </summary>
        public void ShowOndemandScreen()
        {
            BringToFront();
            OnDemandScanTabItem.IsSelected = true;
        }
        public bool IsOndemandScreenOpen()
        {
            return OnDemandScanTabItem.IsSelected;
        }
        public void OpenBigFileScreen()
        {
            BigFilesTab.IsSelected = true;
        }
        public void OpenDuplicatesScreen()
        {
            DuplicatesTab.IsSelected = true;
        
        }
        public void OpenSettingsScreen()
        {
            SettingsTab.IsSelected = true;
        }
        public void OpenSettingsScreenUpdatePanel()
        {
            SettingsScreen.Instance.OpenUpdate();
            SettingsTab.IsSelected = true;
        }
        /// <summary>
        /// The restarting pop-up is shown before the controller is asked to stop; Controller must
        /// already exist.
        /// </summary>
        public void Stop(string title = "")
        {
            ShowPopUpPanel(new RestartingPanel(title));
            Controller.Stop();
        }
        /// <summary>
        /// The model is passed before the tab is selected, so the PrepareForDisplay call from the
        /// selection handler runs after ScanModel.
        /// </summary>
        public void StartOnDemandScan(OnDemandModel onDemandModel)
        {
            OnDemandScreen.Instance.ScanModel(onDemandModel);
            OnDemandScanTabItem.IsSelected = true;
        }
        public void RestartPC()
        {
            Controller.RestartPC();
        }
        #region Life Cycle

        /// <summary>
        /// The tray controller is created before base.OnInitialized, so it exists before any
        /// state-change or close handler reads it.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            _notifyIconControler = new NotifyIconControler();
            StateChanged += OnStateChanged;
            Closing      += OnClosing;
            Closed += OnClosed;
            base.OnInitialized(e);
        }
        /// <summary>
        /// A close request on a visible window is cancelled and the window minimizes to the tray
        /// instead. Only a close while already minimized stops the controller and lets the window
        /// close.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (WindowState != WindowState.Minimized)
            {
                e.Cancel = true;
                WindowState = WindowState.Minimized;
            }
            else if (Controller != null)
            {
                Controller.Stop();
            }
        }
        /// <summary>
        /// The tray icon is hidden and disposed so it does not stay in the notification area after
        /// the window closes.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            TryCatch.Exec(() =>
                          {
                              if (_notifyIconControler.NotifyIcon != null)
                              {
                                  _notifyIconControler.NotifyIcon.Visible = false;
                                  _notifyIconControler.NotifyIcon.Dispose();
                                  _notifyIconControler.NotifyIcon = null;
                              }
                          });
        }
        /// <summary>
        /// When minimized, the window leaves the taskbar and only the tray icon remains. When
        /// restored, it returns to the taskbar and centres only if it has never been moved.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                Topmost                                 = false;
                ShowInTaskbar                           = false;
                _notifyIconControler.NotifyIcon.Visible = true;
            }
            else
            {
                if(!lastLeft.HasValue)
                    this.Center();
                _notifyIconControler.NotifyIcon.Visible = true;
                ShowInTaskbar                           = true;
                Topmost                                 = false;
            }
        }

        /// <summary>
        /// Setting Topmost true then false raises the window above the others without leaving it
        /// pinned on top.
        /// </summary>
        public void BringToFront()
        {
            if (!lastLeft.HasValue)
                this.Center();
            WindowState = WindowState.Normal;
            Topmost     = true;
            WindowState = WindowState.Normal;
            Topmost     = false;
        }
        #endregion
        #region Drag and Drop
        /// <summary>
        /// Undoes the custom-scan radio that MainWindow_OnDragEnter checked.
        /// </summary>
        private void MainWindow_OnDragLeave(object sender, DragEventArgs e)
        {
            dragOverPanel.Visibility = Visibility.Collapsed;
            OnDemandPanel.Instance.CheckCustomScanRadio(false);
        }
        /// <summary>
        /// The drop overlay and custom-scan radio react only when the dashboard is shown and custom
        /// scan is enabled.
        /// </summary>
        private void MainWindow_OnDragEnter(object sender, DragEventArgs e)
        {
            if (MainTabItem.IsSelected && OnDemandPanel.Instance.IsCustomScanEnabled())
            {
                dragOverPanel.Visibility = Visibility.Visible;
                OnDemandPanel.Instance.CheckCustomScanRadio(true);
            }
        }
        /// <summary>
        /// In every other case the effect becomes None and the drag is marked handled, so the
        /// cursor shows that dropping is refused.
        /// </summary>
        private void MainWindow_OnDragOver(object sender, DragEventArgs e)
        {
            if ((!MainTabItem.IsSelected || !OnDemandPanel.Instance.IsCustomScanEnabled()))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }        
        }
        /// <summary>
        /// A premium user's dropped file paths start a custom scan; non-file data is ignored.
        /// Others get the premium pop-up, whose close action unchecks the custom-scan radio.
        /// </summary>
        private void File_Droped(object sender, DragEventArgs e)
        {
            dragOverPanel.Visibility = Visibility.Collapsed;
            if (DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    var model = new OnDemandModel()
                                {
                                    ScanType = OndemandScanType.Custom,
                                    Paths    = files.ToList()
                                };
                    StartOnDemandScan(model);
                }
            }
            else
            {
                var popup = PopUpHelper.GetPremiumPopup();
                popup.CloseAction = () =>
                                    {
                                        OnDemandPanel.Instance.CheckCustomScanRadio(false);
                                    };
                ShowPopUpPanel(new PopUpPanel(popup));
            }
        }
        #endregion
        #region Header Events
        private void SettingsBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OpenSettingsScreen();
        }     
        private void BuySupportBtn_MouseUp()
        {
            ShowUpgrateTopremiumScreen(null);
        }
        public void RequestTrialBtn_MouseUp()
        {
            // SrcId is Base64-encoded into the appid query parameter.
            UrlOpener.TryOpenUrl($"https://www.vendor.example/trial/?platform=win&appid=" + DataBaseControler.SettingsModel.SrcId.Base64Encode());
        }
        private void SupportBtn_MouseUp()
        {
            ShowPopUpPanel(new SupportPanel(UpgradeToPremiumScreen.Instance.model, DataBaseControler.HistoryList), null);
        }
        /// <summary>
        /// The back button on the upgrade tab goes to that screen's Close_Click; on any other tab
        /// it returns to the dashboard.
        /// </summary>
        private void NavigationBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (((TabItem) MainTabControl.SelectedItem) == UpgradeToPremiumTab)
                UpgradeToPremiumScreen.Instance.Close_Click();
            else
                MainTabItem.IsSelected = true;
        }
        /// <summary>
        /// Raises the window, then shows the trial-expired pop-up, whose button opens the upgrade
        /// screen with the current tab as the return target.
        /// </summary>
        public void TrialExpired(object sender, EventArgs eventArgs)
        {
            this.Dispatcher.InvokeAsync(() =>
                                        {
                                            BringToFront();
                                            ShowPopUpPanel(new PopUpPanel(
                                                                          new PopUpModel()
                                                                          {
                                                                              Status = NotificationStatus.TrialExpired,
                                                                              Title = ElreRo.Language.Resources.YourTrialHasExpired,
                                                                              Button1Title = ElreRo.Language.Resources.UpgradeToPremium,
                                                                              Description = ElreRo.Language.Resources.TrialExpiredDescription,
                                                                              BoldDescription = ElreRo.Language.Resources.TrialExpiredBoldDescription,
                                                                              Button1Action = () =>
                                                                                              {
                                                                                                  ShowUpgrateTopremiumScreen(null);
                                                                                              }
                                                                          }));
                                        });
        }
        public void SettingsModelUpdated(object sender, EventArgs eventArgs)
        {
            if (DataBaseControler.SettingsModel.Restart)
            {
                // Waits 2 seconds off the UI thread, then restores the window and clears the
                // Restart flag on the dispatcher, so this branch runs once per restart request.
                Task.Run(async () =>
                         {
                             await Task.Delay(2000);
                             this.Dispatcher.InvokeAsync(() =>
                                                         {
                                                             WindowState = WindowState.Normal;
                                                             DataBaseControler.SettingsModel.Restart = false;
                                                         });
                         });
            }
            else
            {
                CheckForPremiemJustBrought();
            }
            // Header buttons are refreshed after every settings update, in either branch.
            ShowProperHeaderButtons();
        }
        /// <summary>
        /// Runs only while the dashboard is shown. A premium-purchase flag is used up once:
        /// real-time scanning and web protection are switched on and the flag is cleared so this
        /// does not repeat.
        /// </summary>
        private void CheckForPremiemJustBrought()
        {
            this.Dispatcher.InvokeAsync(() =>
                                        {
                                            if (MainTabItem == MainTabControl.SelectedItem)
                                            {
                                                // Null settings count as no purchase.
                                                if (DataBaseControler.SettingsModel?.PremiumWasBrought ?? false)
                                                {
                                                    DataBaseControler.SettingsModel.PremiumWasBrought = false;
                                                    DataBaseControler.SettingsModel.RealTimeScanEnabled = true;
                                                    DataBaseControler.SettingsModel.WebProtectionEnabled = true;
                                                }
                                            }
                                        });
        }
        /// <summary>
        /// The trial button starts hidden on each refresh. On the upgrade tab a non-premium user
        /// gets no Buy button, and Free users see the trial button. Elsewhere, once settings are
        /// ready, Buy is hidden for Premium and labelled for Trial or upgrade. Example: a Free user
        /// on the dashboard sees an orange upgrade button and no support button.
        /// </summary>
        private void ShowProperHeaderButtons()
        {
            this.Dispatcher.InvokeAsync(() =>
                                        {     
                                            RequestTrialBtn.Visibility = Visibility.Collapsed;
                                            // When the settings are not ready and the upgrade tab
                                            // is not selected, BuyBtn keeps whatever state it had
                                            // before.
                                            if ((UpgradeToPremiumTab == MainTabControl.SelectedItem) && (DataBaseControler.SettingsModel.AppStatus != AppStatus.Premium))
                                            {
                                                BuyBtn.Visibility = Visibility.Collapsed;
                                                if (DataBaseControler.SettingsModel.AppStatus == AppStatus.Free)
                                                {
                                                    RequestTrialBtn.Visibility = Visibility.Visible;
                                                }
                                            }
                                            else if (DataBaseControler.SettingsModel.IsReady())
                                            {
                                                BuyBtn.Visibility = (DataBaseControler.SettingsModel.AppStatus == AppStatus.Premium) ? Visibility.Collapsed : Visibility.Visible;
                                                if (DataBaseControler.SettingsModel.AppStatus == AppStatus.Trial)
                                                {
                                                    BuyBtn.Text = ElreRo.Language.Resources.TrialVersion;
                                                    BuyBtn.ButtonStyle = CcButtonStyle.OrangeBold;
                                                }
                                                else
                                                {
                                                    BuyBtn.Text = ElreRo.Language.Resources.UpgradeToPremium;
                                                    BuyBtn.ButtonStyle = CcButtonStyle.Orange;
                                                }
                                            }
                                            
                                            // The support button depends only on Premium status,
                                            // whichever tab is selected.
                                            SupportBtn.Visibility = DataBaseControler.SettingsModel.AppStatus == AppStatus.Premium ? Visibility.Visible : Visibility.Collapsed;
                                        });


        }
        #endregion
        /// <summary>
        /// Notifications are blocked in game mode. Otherwise they are allowed only when the window
        /// is inactive or the given element is not visible to the user within this window.
        /// </summary>
        public bool IsReadyForNotificationWin(FrameworkElement element)
                    {
                        if (Model.GameMode)
                            return false;
                        return !IsActive || !element.IsUserVisibleInContainer(this);
                    }
    }

}

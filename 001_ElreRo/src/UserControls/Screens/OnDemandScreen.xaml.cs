/*
 * Drives on-demand scans from the UI and shows their progress and the last scan's results.
 * ScanModel fills the shared OndemandControler.Model and either updates the virus definitions
 * first or starts the scan; UpdateFinishedReceived then starts the scan unless a stop was
 * requested. Controller events arrive off the UI thread and are marshalled through the Dispatcher.
 * OnDemandStopedReceived requests the saved history, and its arrival in OnDemandResultsReceived
 * fills the result list, counters and footer. OnDemandScreenStatus, _stopPressed and
 * waitingForQuarantine are the state these handlers share, and the scan and update handlers ignore
 * events until the first engine info moves the status out of Unknown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ElreRo.Collections;
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Common.Extensions;
using ElreRo.Controllers;
using ElreRo.Enums;
using ElreRo.Extensions;
using ElreRo.Helpers;
using ElreRo.Language;
using ElreRo.UserControls.Panels;
using ElreRo.ValueConverters;
using ElreRo.Windows;

namespace ElreRo.UserControls.Screens {
  /// <summary>
  /// Interaction logic for OnDemandScreen.xaml
  /// </summary>
  public partial class OnDemandScreen : UserControl, IUserControl {
    #region Properties
    /// <summary>
    /// The last scan-finished notification opened here; it is hidden before a new one is opened and
    /// whenever this screen becomes visible in the main window.
    /// </summary>
    private NotificationWindow _notificationWin;
    private readonly TypeType[] _browserTypes = { TypeType.Extension, TypeType.Extension };
    /// <summary>
    /// Stays Unknown until EngineInfoReceived sets Ready; the scan, update and internet-loss
    /// handlers return early while it is Unknown, so no scan UI reacts before engine info exists.
    /// </summary>
    public OnDemandScreenStatus OnDemandScreenStatus { get; private set; }
    /// <summary>
    /// Set by DesinfectSelected and cleared by the next OnDemandResultsReceived, which then shows
    /// the summary; while true, the results list and footer buttons are disabled.
    /// </summary>
    private bool waitingForQuarantine = false;
    /// <summary>
    /// Null until the first ScanModel or stop request. UpdateFinishedReceived starts a scan only
    /// when this is exactly false, so null takes the same branch as a pressed stop there.
    /// </summary>
    private bool? _stopPressed;
    /// <summary>
    /// One-shot 100 ms timer that delays a history save. Being a System.Timers.Timer, its Elapsed
    /// runs on a pool thread, not the UI thread.
    /// </summary>
    private Timer _historyChangedTimer;
    /// <summary>
    /// History waiting to be saved on the next timer tick; the tick swaps it out for null in one
    /// atomic step.
    /// </summary>
    private HistoryModel _historyToSave;
    /// <summary>
    /// Set to the last constructed screen at the end of the constructor; EngineInfoReceived goes
    /// through it for the startup scan.
    /// </summary>
    public static OnDemandScreen Instance;

    /// <summary>
    /// Provider over the history's ThreatsOnLastScan set; each results refresh wraps it in a new
    /// virtualizing collection for the list.
    /// </summary>
    private HashSetItemsProvider<ScanedItem> _lastScanThreadsProvider;
    #endregion

    #region Init
    public OnDemandScreen() {
      this.InitializeComponent();
      this.ScanStopButton.MouseUp += (s, e) => this.ScanStopButton_Click();
      this.StartOver.MouseUp += (s, e) => this.StartOverClicked();
      this.RemoveSelected.MouseUp += (s, e) => this.RemoveSelectedClicked();
      this.QuarantineSelected.MouseUp += (s, e) => this.QuarantineSelectedClicked();
      this.UpgradeToPremium.MouseUp += (s, e) => this.UpgradeClicked();
      // Bindings read the controller's shared Model, so progress, counts and update text written
      // by the handlers below appear without explicit UI calls.
      this.DataContext = OndemandControler.Model;

      // The list reads from the current HistoryModel.ThreatsOnLastScan through this provider
      // rather than from a copy.
      this._lastScanThreadsProvider = new HashSetItemsProvider<ScanedItem>(DataBaseControler.HistoryModel.ThreatsOnLastScan);
      AsyncVirtualizingCollection<ScanedItem> asyncCollection = new AsyncVirtualizingCollection<ScanedItem>(this._lastScanThreadsProvider);

      this.OndemandResultsList.ItemsSource = asyncCollection;
      this.OndemandResultsList.DataContext = asyncCollection;

      // Both main-window activation and this control's own visibility change re-check whether the
      // screen is actually seen, so the notification hides once the user is looking at the
      // results.
      MainWindow.Instance().Activated += (s, e) => {
        this.VisibilytyChanged();
      };

      this.IsVisibleChanged += (s, e) => {
        this.VisibilytyChanged();
      };

      CollectionViewSource.GetDefaultView(this.OndemandResultsList.ItemsSource);

      // Called with no history, so the history is requested at once on this thread with nothing
      // queued to save; this loads the last results on startup.
      this.RequestOndemandResults();
      this.onDemandBusyGif.Visibility = Visibility.Collapsed;
      this.ScaningGif.AutoStart = false;

      this._historyChangedTimer = new Timer();
      this._historyChangedTimer.Interval = 100;
      // AutoReset false makes each Start produce exactly one Elapsed, which is what the debounce
      // in RequestOndemandResults relies on.
      this._historyChangedTimer.AutoReset = false;
      this._historyChangedTimer.Elapsed += _historyChangedTimer_Tick;

      OndemandControler.SendDefaultQuickScanModel();

      // When the scan pane shows or hides while no scan runs, the counters and indicator circles
      // are reset so numbers from the previous scan are not left on screen.
      ScanScreen.IsVisibleChanged += (s, e) => {
        if (OnDemandScreenStatus != OnDemandScreenStatus.Scaning) {
          this.setThreatsFoundCircleColor(false);
          this.setSuspiciousFoundCircleColor(false);
          OndemandControler.Model.ScanDuration = new TimeSpan(0);
          OndemandControler.Model.ItemsScaned = 0;
          OndemandControler.Model.ItemsInfected = 0;
          OndemandControler.Model.SuspicousItems = 0;
          OndemandControler.Model.Progress = 0;
        }
      };

      // Subscribes to the controllers' static events; every handler below that touches controls
      // marshals to the Dispatcher because these events are raised off the UI thread.
      DataBaseControler.SettingsReceived += SettingsModelUpdated;
      DataBaseControler.OnDemandResultsReceived += OnDemandResultsReceived;
      UpdateControler.EngineInfoReceived += this.EngineInfoReceived;
      UpdateControler.UpdateNotAvailableReceived += this.UpdateFinishedReceived;
      // Update-not-available and update-finished share one handler, so a scan waiting on the
      // update starts in both cases.
      UpdateControler.UpdateFinishedReceived += this.UpdateFinishedReceived;
      UpdateControler.InstallingUpdatesReceived += this.InstallingUpdatesReceived;
      UpdateControler.ProgressReceived += this.ProgressReceived;
      UpdateControler.InternetConnectionLostReceived += this.InternetConnectionLostReceived;
      OndemandControler.OnDemandStartedReceived += OnDemandStartedReceived;
      OndemandControler.OnDemandStartingReceived += OnDemandStartingReceived;
      OndemandControler.OnDemandStopedReceived += OnDemandStopedReceived;
      OndemandControler.OnDemandStopppingReceived += OnDemandStopppingReceived;
      RemovableDiskControler.RemovableDiskReceived += this.RemovableDiskReceived;
      // Assigned after all wiring, so code reading Instance sees a fully initialised screen.
      Instance = this;
    }

    /// <summary>
    /// Hides the scan-finished notification only when this screen is visible within the main
    /// window, so the user does not see both at once.
    /// </summary>
    private void VisibilytyChanged() {
      if (this.IsUserVisibleInContainer(MainWindow.Instance())) this._notificationWin?.HideWin();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Returns true only when ondemand is ready (not scanning) and no threads are in scan, waiting for startover
    /// </summary>
    public bool ReadyForScan() {
      // Ready requires the on-demand station to be stopped and every threat of the last scan to be
      // resolved; unresolved results block a new scan until start over.
      if (OndemandControler.StationStatus != StationStatus.Stoped) return false;
      return DataBaseControler.HistoryModel.AllThreatsResolved();
    }

    /// <summary>
    /// Ready and ResultsReady show the results pane, titled with the last scan's short date when
    /// one exists; Scaning, Updating, InternetLost and Unknown show the scan pane instead.
    /// </summary>
    public void PrepareForDisplay() {
      if (OnDemandScreenStatus == OnDemandScreenStatus.ResultsReady ||
          OnDemandScreenStatus == OnDemandScreenStatus.Ready) {
        this.setThreatsFoundCircleColor(false);
        this.setSuspiciousFoundCircleColor(false);
        this.ResultsScreen.Visibility = Visibility.Visible;
        this.ScanScreen.Visibility = Visibility.Collapsed;
        this.ResultsTitle.Text = ElreRo.Language.Resources.LastThreatScanResults;
        if (DataBaseControler.HistoryModel.ScanDate.HasValue) this.ResultsTitle.Text += " (" + DataBaseControler.HistoryModel.ScanDate.Value.ToShortDateString() + ")";
      } else {
        this.ResultsScreen.Visibility = Visibility.Collapsed;
        this.ScanScreen.Visibility = Visibility.Visible;
      }
    }

    public OndemandScanType? GetScanType() {
      return OndemandControler.Model.ScanType;
    }
    #endregion

    #region Send request Methods
    #region Removable Disks
    /// <summary>
    /// Offers a scan of a newly connected drive only when the removable-disk station is stopped,
    /// its response asks for no action and no on-demand scan is running.
    /// </summary>
    internal void RemovableDiskReceived(object sender, EventArgs e) {
      if (RemovableDiskControler.StationStatus != StationStatus.Stoped) return;
      if (RemovableDiskControler.RemovableDiskResponse.Action != RemovableDiskAction.None ||
          OndemandControler.StationStatus != StationStatus.Stoped) return;
      this.Dispatcher.InvokeAsync(() => {
        // Game mode is read on the UI thread because it lives on the main window's model; in game
        // mode no notification is shown.
        if (MainWindow.Instance()?.Model.GameMode ?? false) return;
        NotificationMsg notificationMsg = new NotificationMsg {
          Text = ElreRo.Language.Resources.NewlyConnectedDriveDetected + " \"" + RemovableDiskControler.RemovableDiskResponse.DiskPath + "\"", Description = ElreRo.Language.Resources.NewlyConnectedDriveDetectedDescription, Btn2Action = () => {
            MainWindow mainWin = MainWindow.Instance();
            if (mainWin == null) return;
            MainWindow.Instance()?.BringToFront();
            OnDemandModel onDemandModel = new OnDemandModel();
            onDemandModel.ScanType = OndemandScanType.Custom;
            onDemandModel.Paths = new List<string> { RemovableDiskControler.RemovableDiskResponse.DiskPath };
            mainWin.StartOnDemandScan(onDemandModel);
          }, Btn2Title = ElreRo.Language.Resources.Scan + " " + RemovableDiskControler.RemovableDiskResponse.DiskPath, Width = 400
        };
        NotificationWindowPool.Instance.Open(notificationMsg);
      });
    }
    #endregion

    #region Handles
    private void HandleGenericOndemandAction() {
      this.LoadingGrid.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Switches to Scaning with the busy indicator on and both circles hidden until counts arrive;
    /// the scanning animation stays off until OnDemandStartedReceived sees a response.
    /// </summary>
    internal void OnDemandStartingReceived(object sender, EventArgs e) {
      if (this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      this.Dispatcher.InvokeAsync(() => {
        this.HandleGenericOndemandAction();
        this.OnDemandScreenStatus = OnDemandScreenStatus.Scaning;
        this.ScaningGif.AutoStart = false;
        this.onDemandBusyGif.Visibility = Visibility.Visible;
        this.setThreatsFoundCircleColor(false);
        this.setSuspiciousFoundCircleColor(false);
      });
    }

    internal void OnDemandStartedReceived(object sender, EventArgs e) {
      if (this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      // Uses the synchronous Invoke, unlike the other handlers, so the raising thread waits until
      // the UI reflects the started scan.
      this.Dispatcher.Invoke(() => {
        this.HandleGenericOndemandAction();
        // The busy indicator stays only while update text is present, that is while the
        // definitions update is still being reported.
        this.onDemandBusyGif.Visibility = string.IsNullOrEmpty(OndemandControler.Model.UpdateInfo) ? Visibility.Collapsed : Visibility.Visible;

        this.OnDemandScreenStatus = OnDemandScreenStatus.Scaning;
        // The scanning animation starts only once the controller holds a response; the current
        // file label is emptied when there is none.
        this.ScaningGif.AutoStart = OndemandControler.OnDemandResponse != null;

        this.currentPathLabel.Text = OndemandControler.OnDemandResponse?.CurrentFile ?? "";
        this.setThreatsFoundCircleColor(OndemandControler.Model.ItemsInfected > 0);
        this.setSuspiciousFoundCircleColor(OndemandControler.Model.SuspicousItems > 0);
      });
    }

    /// <summary>
    /// Copies the infected files into EngineInfoModel.LastOnDemandResults and splits them by
    /// suspicious type. Example: three results with one suspicious gives threats 2 and suspicious
    /// 1, both circles shown, ResultsReady and the threat sound.
    /// </summary>
    internal void OnDemandStopppingReceived(object sender, EventArgs e) {
      if (this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      this.Dispatcher.InvokeAsync(() => {
        this.HandleGenericOndemandAction();

        // With no response or no infected-file list the status is left unchanged; the later
        // stopped event still requests results.
        if (OndemandControler.OnDemandResponse == null) return;
        UpdateControler.EngineInfoModel.LastOnDemandResults = OndemandControler.OnDemandResponse.InfectedFiles;
        if (OndemandControler.OnDemandResponse.InfectedFiles == null) return;
        double threats = UpdateControler.EngineInfoModel.LastOnDemandResults?.Where(t => !t.ThreatType.IsSuspiciosType()).Count() ?? 0;
        double suspicous = UpdateControler.EngineInfoModel.LastOnDemandResults?.Where(t => t.ThreatType.IsSuspiciosType()).Count() ?? 0;
        this.setThreatsFoundCircleColor(threats > 0);
        this.setSuspiciousFoundCircleColor(suspicous > 0);

        // An empty list sets Ready and plays the success sound; any result sets ResultsReady and
        // plays the threat sound.
        if ((UpdateControler.EngineInfoModel.LastOnDemandResults?.Count ?? 0) == 0) {
          this.OnDemandScreenStatus = OnDemandScreenStatus.Ready;
          SoundsManager.Instance.PlaySuccess();
        } else {
          this.OnDemandScreenStatus = OnDemandScreenStatus.ResultsReady;
          SoundsManager.Instance.PlayThreatFound();
        }
      });
    }

    internal void OnDemandStopedReceived(object sender, EventArgs e) {
      if (this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      // Refreshes the quarantine list, then on the UI thread requests history, which later drives
      // OnDemandResultsReceived, and shows a finished notification.
      QuarantineControler.RequestList();
      this.Dispatcher.InvokeAsync(() => {
        this.HandleGenericOndemandAction();
        // Counts come from the response when one exists and fall back to the shared Model
        // otherwise.
        double itemsInfected = OndemandControler.OnDemandResponse?.ItemsInfected ?? OndemandControler.Model.ItemsInfected;
        double suspicousItems = OndemandControler.OnDemandResponse?.SuspicousItems ?? OndemandControler.Model.SuspicousItems;
        AppCenterHelper.TrackEvent(TrackEvent.OnDemandFinish, new Dictionary<string, string> { { ElreRo.Language.Resources.Infected, $"{itemsInfected}" } });
        // The selection text is cleared here and rebuilt once the new results arrive.
        this.SellectionInfo.Text = string.Empty;
        this.RequestOndemandResults();

        // Compared with false so that a missing main window, which yields null, still lets the
        // notification open.
        if (MainWindow.Instance()?.IsReadyForNotificationWin(this) == false) return;
        string scanType = this.GetScanType().ToStringLowered();
        NotificationMsg notificationMsg = new NotificationMsg {
          Text = ElreRo.Language.Resources.ScanningFinished, Description = string.Format(ElreRo.Language.Resources.NoMalwareFound, scanType), NotificationStatus = NotificationStatus.Success
        };
        // Example: 1 infected and 0 suspicious picks SingleMalwareFound, 0 and 2 picks
        // MultiSuspicousFound, 2 and 1 picks MalwareAndSuspicousFound. Such warnings stay open,
        // hide the close button and offer to open this screen.
        if (itemsInfected > 0 || suspicousItems > 0) {
          notificationMsg.AutoClose = false;
          if (suspicousItems == 0) notificationMsg.Description = string.Format(itemsInfected == 1 ? ElreRo.Language.Resources.SingleMalwareFound : ElreRo.Language.Resources.MultiMalwareFound, scanType);
          else if (itemsInfected == 0) notificationMsg.Description = string.Format(suspicousItems == 1 ? ElreRo.Language.Resources.SingleSuspicousFound : ElreRo.Language.Resources.MultiSuspicousFound, scanType);
          else notificationMsg.Description = string.Format(ElreRo.Language.Resources.MalwareAndSuspicousFound, scanType);
          notificationMsg.NotificationStatus = NotificationStatus.Warning;
          notificationMsg.Btn2Action = () => {
            MainWindow.Instance()?.ShowOndemandScreen();
          };
          notificationMsg.Btn2Title = ElreRo.Language.Resources.ResolveFoundThreats;
          notificationMsg.HideCloseButton = true;
        }
        // The previous notification is hidden before being replaced, so only one scan-finished
        // notification is open at a time from this screen.
        this._notificationWin?.HideWin();
        this._notificationWin = NotificationWindowPool.Instance.Open(notificationMsg);
        this._notificationWin.Show();
      });
    }
    #endregion

    /// <summary>
    /// Hidden rather than Collapsed keeps the circle's layout space, so the surrounding text does
    /// not shift when it appears.
    /// </summary>
    private void setThreatsFoundCircleColor(bool found) {
      this.thereatsFoundCircle.Visibility = found ? Visibility.Visible : Visibility.Hidden;
    }

    private void setSuspiciousFoundCircleColor(bool found) {
      this.SuspicousCircle.Visibility = found ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>
    /// The first engine info moves the status from Unknown to Ready. With the -startScan
    /// command-line argument and no recorded previous scan duration, a Quick scan starts and the
    /// screen opens; each call refreshes the stop button.
    /// </summary>
    internal void EngineInfoReceived(object sender, EventArgs e) {
      this.Dispatcher.InvokeAsync(() => {
        if (this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
          this.ScaningGif.AutoStart = false;
          this.OnDemandScreenStatus = OnDemandScreenStatus.Ready;
          //if programm is started from boot automatically start scan
          if (Environment.GetCommandLineArgs().Contains("-startScan")) {
            if (DataBaseControler.HistoryModel.DurationLastScan.TotalMilliseconds <= 0) {
              OnDemandModel onDemandModel = new OnDemandModel { ScanType = OndemandScanType.Quick };
              // ScanModel returns false when no paths result or engine info is missing, and the
              // screen is then not opened.
              if (Instance.ScanModel(onDemandModel)) MainWindow.Instance()?.ShowOndemandScreen();
            }
          }
        }
        this.UpdateStopButton();
      });
    }

    /// <summary>
    /// Reports update progress only after a scan was requested (Model has paths) and while the
    /// update station runs. Example: progress 42.7 formats with F0 as 43%, and the status becomes
    /// Updating.
    /// </summary>
    internal void ProgressReceived(object sender, EventArgs e) {
      if (!OndemandControler.Model.Paths.Any() || this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      if (UpdateControler.StationStatus == StationStatus.Stoped) return;
      this.Dispatcher.InvokeAsync(() => {
        OndemandControler.Model.UpdateInfo = $"{ElreRo.Language.Resources.UpdatingAntiMalwareDatabase} {UpdateControler.UpdateProgressModel.Progress:F0}%";
        OndemandControler.Model.UpdateInfo4Panel = $"{ElreRo.Language.Resources.Updating} {UpdateControler.UpdateProgressModel.Progress:F0}%";
        this.OnDemandScreenStatus = OnDemandScreenStatus.Updating;
        OndemandControler.Model.Progress = UpdateControler.UpdateProgressModel.Progress;
        this.currentPathLabel.Text = string.Format(ElreRo.Language.Resources.DownloadingOfSpeed, UpdateControler.UpdateProgressModel.Downloaded.ConvertBytes(), UpdateControler.UpdateProgressModel.Total.ConvertBytes(), UpdateControler.UpdateProgressModel.Speed.ConvertSpeed());
      });
    }

    /// <summary>
    /// Shows the installing text on both the screen and the panel; only the file label is cleared,
    /// on the UI thread.
    /// </summary>
    internal void InstallingUpdatesReceived(object sender, EventArgs e) {
      if (!OndemandControler.Model.Paths.Any() || this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      OndemandControler.Model.UpdateInfo = ElreRo.Language.Resources.InstallingUpdates;
      OndemandControler.Model.UpdateInfo4Panel = OndemandControler.Model.UpdateInfo;
      this.Dispatcher.InvokeAsync(() => {
        this.currentPathLabel.Text = string.Empty;
      });
    }

    /// <summary>
    /// Acts only when no signatures are loaded at all; with existing definitions a lost connection
    /// does not interrupt the flow.
    /// </summary>
    internal void InternetConnectionLostReceived(object sender, EventArgs e) {
      if (!OndemandControler.Model.Paths.Any() || this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      if ((UpdateControler.EngineInfoModel.EngineInfo?.SignaturesCount ?? 0) != 0) return;
      this.Dispatcher.InvokeAsync(() => {
        // Setting the stop flag makes a following UpdateFinishedReceived take the start-over
        // branch instead of starting a scan with no definitions.
        this._stopPressed = true;
        this.OnDemandScreenStatus = OnDemandScreenStatus.InternetLost;
        PopUpPanel popUpPanel = new PopUpPanel(
          new PopUpModel {
            Status = NotificationStatus.Warning,
            Title = ElreRo.Language.Resources.OnDemandInternetConnectionLost,
            Description = ElreRo.Language.Resources.OnDemandInternetConnectionLostDescription,
            Button1Title = ElreRo.Language.Resources.Close,
            Button1Action = () => {
              OndemandControler.Model.UpdateInfo = string.Empty;
              OndemandControler.Model.UpdateInfo4Panel = OndemandControler.Model.UpdateInfo;
              this.currentPathLabel.Text = string.Empty;
              OndemandControler.Model.Progress = 0;
              this.onDemandBusyGif.Visibility = Visibility.Collapsed;
              this.StartOverAction();
              this._stopPressed = false;
              this.OnDemandScreenStatus = OnDemandScreenStatus.Ready;
            },
            CloseAction = () => {
              this._stopPressed = false;
            },
            Button2Visibility = Visibility.Collapsed
          });
        popUpPanel.Height = 280;
        MainWindow.Instance()?.ShowPopUpPanel(popUpPanel);
      });
    }

    /// <summary>
    /// Runs once the update station has stopped. Exactly false for the stop flag starts the scan
    /// from this event's thread; anything else clears the update text and starts over on the UI
    /// thread.
    /// </summary>
    internal void UpdateFinishedReceived(object sender, EventArgs e) {
      if (!OndemandControler.Model.Paths.Any() || this.OnDemandScreenStatus == OnDemandScreenStatus.Unknown) {
        return;
      }
      if (UpdateControler.StationStatus != StationStatus.Stoped) return;
      if (this._stopPressed == false) {
        this.Dispatcher.InvokeAsync(() => {
          this.currentPathLabel.Text = string.Empty;
        });
        OndemandControler.StartScan();
      } else {
        OndemandControler.Model.UpdateInfo = "";
        OndemandControler.Model.UpdateInfo4Panel = OndemandControler.Model.UpdateInfo;
        this.Dispatcher.InvokeAsync(() => {
          this.onDemandBusyGif.Visibility = Visibility.Collapsed;
          this.OnDemandScreenStatus = OnDemandScreenStatus.Ready;
          this.StartOverAction();
        });
      }
    }
    #endregion

    #region Control events    
    /// <summary>
    /// Asks for confirmation, with the text chosen by whether an update is running. Yes sets the
    /// stop flag, stops the update if updating, stops the scan and turns the button into a disabled
    /// Stopping button.
    /// </summary>
    private void ScanStopButton_Click() {
      PopUpModel args = new PopUpModel {
        Status = NotificationStatus.Warning, Description = this.OnDemandScreenStatus == OnDemandScreenStatus.Updating ? ElreRo.Language.Resources.CancelUpdateProcess : ElreRo.Language.Resources.CancelOndemandDescription, Title = OndemandControler.GetStopScanTitle(), Button1Title = ElreRo.Language.Resources.Yes, Button1Action = () => {
          this._stopPressed = true;
          if (this.OnDemandScreenStatus == OnDemandScreenStatus.Updating) UpdateControler.StopUpdate();
          OndemandControler.StopScan();
          this.UpdateStopButton();
        }, Button2Title = ElreRo.Language.Resources.No
      };
      MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(args));
    }

    private void ScanBtn_Click(object sender, RoutedEventArgs e) {
      string folderPath = FolderSelector.Get();
      // A null or empty path means the folder picker was cancelled, and nothing is tracked or
      // started.
      if (string.IsNullOrEmpty(folderPath)) return;
      AppCenterHelper.TrackEvent(TrackEvent.OnDemandStart, null);
      OnDemandModel onDemandModel = new OnDemandModel {
        Paths = new List<string> { folderPath }, ScanType = OndemandScanType.Custom
      };
      this.ScanModel(onDemandModel);
    }

    /// <summary>
    /// Returns false and changes nothing when, after AddPaths, there are no paths or no engine info
    /// model. Otherwise resets the stop flag and progress, copies scan type and paths into the
    /// shared Model and marks it unscheduled.
    /// </summary>
    public bool ScanModel(OnDemandModel onDemandModel) {
      onDemandModel.AddPaths();
      if (onDemandModel.Paths.Count() == 0 || UpdateControler.EngineInfoModel == null) return false;
      this._stopPressed = false;
      this.UpdateStopButton();
      this.ScaningGif.AutoStart = false;

      OndemandControler.Model.ScanType = onDemandModel.ScanType;
      OndemandControler.Model.Paths = onDemandModel.Paths;
      OndemandControler.Model.Scheduled = false;
      OndemandControler.Model.Progress = 0;
      this.currentPathLabel.Text = string.Empty;

      // The status is Updating even when the scan starts directly; OnDemandStartingReceived
      // switches it to Scaning.
      this.OnDemandScreenStatus = OnDemandScreenStatus.Updating;
      AppCenterHelper.TrackEvent(TrackEvent.OnDemandStart, new Dictionary<string, string>() { { "ScanType", $"{OndemandControler.Model.ScanType}" } });
      OndemandControler.SetHeaderDescriptiopnText();
      // Updates first when definitions are missing, older than 120 minutes, or an update is
      // already running. Example: a file date 180 minutes old exceeds 120, so the scan starts
      // later from UpdateFinishedReceived.
      if (UpdateControler.EngineInfoModel.EngineInfo == null || DateTime.UtcNow - UpdateControler.EngineInfoModel.EngineInfo.UpdateFileDate > TimeSpan.FromMinutes(120) || UpdateControler.StationStatus != StationStatus.Stoped) {
        this.UpdateVirusDefinitions();
      } else {
        OndemandControler.StartScan();
      }
      // Called after the status is set, so the scan pane is the one shown.
      this.PrepareForDisplay();
      return true;
    }

    /// <summary>
    /// Outside Updating the button is enabled only when signatures are loaded; during Updating its
    /// enabled state is kept. A pressed stop always wins, showing a gray, disabled Stopping button.
    /// </summary>
    private void UpdateStopButton() {
      if (this.OnDemandScreenStatus != OnDemandScreenStatus.Updating)
        this.ScanStopButton.IsEnabled = (UpdateControler.EngineInfoModel.EngineInfo?.SignaturesCount ?? 0) != 0;
      if (this._stopPressed == true) {
        this.ScanStopButton.Text = ElreRo.Language.Resources.Stopping;
        this.ScanStopButton.ButtonStyle = CcButtonStyle.Gray;
        this.ScanStopButton.IsEnabled = false;
      } else {
        this.ScanStopButton.Text = ElreRo.Language.Resources.Cancel;
        this.ScanStopButton.ButtonStyle = CcButtonStyle.Red;
      }
    }

    /// <summary>
    /// Shows the checking text and busy indicator, then asks for a manual update; the scan
    /// continues from UpdateFinishedReceived.
    /// </summary>
    private void UpdateVirusDefinitions() {
      this.onDemandBusyGif.Visibility = Visibility.Visible;
      OndemandControler.Model.UpdateInfo = ElreRo.Language.Resources.ChekingForUpdates;
      OndemandControler.Model.UpdateInfo4Panel = OndemandControler.Model.UpdateInfo;
      this.OnDemandScreenStatus = OnDemandScreenStatus.Updating;
      this.ScaningGif.AutoStart = false;
      UpdateControler.StartUpdate(UpdateType.Manual);
    }
    #endregion

    #region Data events
    /// <summary>
    /// Runs on a timer thread when the timer elapses, and inline when called directly.
    /// _historyToSave is taken and cleared in one step, so the next direct call requests history
    /// without saving and a history queued meanwhile is kept for the next tick.
    /// </summary>
    private void _historyChangedTimer_Tick(object sender, EventArgs e) {
      DataBaseControler.RequestHistory(System.Threading.Interlocked.Exchange(ref this._historyToSave, null));
    }

    /// <summary>
    /// With a history, restarts the 100 ms timer so several saves within that window collapse into
    /// one save of the latest history. Without one, requests history at once on the caller's
    /// thread, also taking any queued history.
    /// </summary>
    private void RequestOndemandResults(HistoryModel historyToSave = null) {
      if (historyToSave != null) {
        this._historyChangedTimer.Stop();
        this._historyToSave = historyToSave;
        this._historyChangedTimer.Start();
      } else {
        this._historyChangedTimer_Tick(null, null);
      }
    }

    private void UpdateFooterButtons() {
      // When every fixable threat is resolved the removal, quarantine and selection controls go
      // away; otherwise they show, with quarantine only when premium features are available.
      if (DataBaseControler.HistoryModel.AllFixableThreatsResolved()) {
        this.RemoveSelected.Visibility = Visibility.Collapsed;
        this.QuarantineSelected.Visibility = Visibility.Collapsed;
        this.chkStatusHeader.Visibility = Visibility.Hidden;
        this.SellectionInfo.Visibility = Visibility.Hidden;
      } else {
        this.chkStatusHeader.Visibility = Visibility.Visible;
        this.SellectionInfo.Visibility = Visibility.Visible;
        this.RemoveSelected.Visibility = Visibility.Visible;
        this.QuarantineSelected.Visibility = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable() ? Visibility.Visible : Visibility.Collapsed;
      }
      // AppStatus is read on a pool thread and the result applied on the UI thread; the upgrade
      // button shows only for the Free status.
      Task.Run(() => {
        AppStatus appStatus = DataBaseControler.SettingsModel.AppStatus;
        this.Dispatcher.InvokeAsync(() => {
          this.UpgradeToPremium.Visibility = appStatus == AppStatus.Free ? Visibility.Visible : Visibility.Collapsed;
        });
      });
    }

    public void SettingsModelUpdated(object sender, EventArgs eventArgs) {
      this.Dispatcher.InvokeAsync(() => {
        // Receiving settings also ends the loading overlay, as the scan events do through
        // HandleGenericOndemandAction.
        this.LoadingGrid.Visibility = Visibility.Collapsed;
        this.UpdateFooterButtons();
      });
    }

    /// <summary>
    /// Ignored while a definitions update runs or when the last scan scanned nothing. The header
    /// checkbox state is computed from non-null threats before dispatching.
    /// </summary>
    public void OnDemandResultsReceived(object sender, EventArgs eventArgs) {
      if (this.OnDemandScreenStatus == OnDemandScreenStatus.Updating) return;
      if (DataBaseControler.HistoryModel.ScannedOnLastScan <= 0) return;
      bool allChecked = DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(t => t != null).All(t => t.Selected);
      this.Dispatcher.InvokeAsync(() => {
        this.LastScanItemsDetected.Text = $"{new CountConverter().Convert(DataBaseControler.HistoryModel.ThreatsFound, null, null, null)}";
        this.LastScanItemsScaned.Text = $"{new CountConverter().Convert(DataBaseControler.HistoryModel.ScannedOnLastScan, null, null, null)}";
        this.LastScanDuration.Text = $"{new TimeSpanConverter().Convert(DataBaseControler.HistoryModel.DurationLastScan, null, null, null)}";
        this.ResultsScreen.Visibility = Visibility.Visible;
        // The stop flag is read and cleared here: a stopped scan with no threats starts over
        // silently instead of showing the no-malware popup.
        bool stopPressed = this._stopPressed == true;
        this._stopPressed = false;
        OndemandControler.Model.Progress = 0;
        this.ResultsTitle.Text = ElreRo.Language.Resources.ThreatScanResults;
        this.ScanScreen.Visibility = Visibility.Collapsed;
        // Arrival of results after a removal or quarantine request ends the wait, re-enables the
        // controls and shows the summary.
        if (this.waitingForQuarantine) {
          this.waitingForQuarantine = false;
          this.WaitingForQuarantineChanged();
          this.ShowSummaryPopUp(DataBaseControler.HistoryModel);
        }
        // All resolved means Ready with the footer hidden and a taller list (353); otherwise
        // ResultsReady with the footer shown and the list 68 units shorter (285).
        if (DataBaseControler.HistoryModel.AllThreatsResolved()) {
          this.OnDemandScreenStatus = OnDemandScreenStatus.Ready;
          this.OndemandResultsList.Height = 353;
          this.footerPanel.Visibility = Visibility.Collapsed;
        } else {
          this.OndemandResultsList.Height = 285;
          this.footerPanel.Visibility = Visibility.Visible;
          this.OnDemandScreenStatus = OnDemandScreenStatus.ResultsReady;
        }
        // Handlers are detached while IsChecked is set so selectAll and unSelectAll do not run and
        // overwrite the per-item selections.
        this.chkStatusHeader.Unchecked -= this.unSelectAll;
        this.chkStatusHeader.Checked -= this.selectAll;
        this.chkStatusHeader.IsChecked = allChecked;
        this.chkStatusHeader.Unchecked += this.unSelectAll;
        this.chkStatusHeader.Checked += this.selectAll;
        this.UpdateFooterButtons();
        // A fresh collection over the same provider makes the list re-read the current threat set.
        AsyncVirtualizingCollection<ScanedItem> asyncCollection = new AsyncVirtualizingCollection<ScanedItem>(this._lastScanThreadsProvider);
        this.OndemandResultsList.ItemsSource = asyncCollection;
        this.OndemandResultsList.DataContext = asyncCollection;
        if (DataBaseControler.HistoryModel.ThreatsOnLastScan.Any()) {
          this.ListHeader.Visibility = Visibility.Visible;
          this.OndemandResultsList.Visibility = Visibility.Visible;
          (this.GetDescendantByType(this.OndemandResultsList, typeof(ScrollViewer)) as ScrollViewer).ScrollToTop();
          this.EmptyListHeader.Visibility = Visibility.Collapsed;
          // A null sender skips the per-item propagation and only recounts the selection text and
          // button states.
          this.listItemCheckBoxClick(null, null);
        } else {
          OndemandControler.Model.NoThreatsFoundMessage = string.Format(ElreRo.Language.Resources.NoMalwareFound, this.GetScanType().ToStringLowered());
          this.ListHeader.Visibility = Visibility.Collapsed;
          this.OndemandResultsList.Visibility = Visibility.Hidden;
          this.EmptyListHeader.Visibility = Visibility.Visible;
          // After a start over, the no-malware popup is not shown again.
          if (DataBaseControler.HistoryModel.StartOverLastScan) return;
          if (!stopPressed) {
            string description = ElreRo.Language.Resources.NoMalwareFoundDescription;
            // Real-time or web protection being on chooses the alternative description text.
            if (DataBaseControler.SettingsModel.RealTimeScanEnabled || DataBaseControler.SettingsModel.WebProtectionEnabled) description = ElreRo.Language.Resources.NoMalwareFoundDescriptionRealtimeOn;
            PopUpModel args = new PopUpModel {
              Status = NotificationStatus.Success, Title = ElreRo.Language.Resources.NoMalwareFoundGoodForYou, Description = description, Button1Title = "", Button2Title = ElreRo.Language.Resources.Done, Button2Action = () => { this.StartOverAction(); }
            };
            MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(args));
          } else {
            this.StartOverAction();
          }
        }
      });
    }

    /// <summary>
    /// Depth-first search for the first element whose exact runtime type equals the given type;
    /// subclasses do not match. ApplyTemplate runs first so templated children exist, and null is
    /// returned when nothing matches.
    /// </summary>
    public Visual GetDescendantByType(Visual element, Type type) {
      if (element == null) return null;
      if (element.GetType() == type) return element;
      Visual foundElement = null;
      if (element is FrameworkElement frameworkElement) frameworkElement.ApplyTemplate();
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) {
        var visual = VisualTreeHelper.GetChild(element, i) as Visual;
        foundElement = this.GetDescendantByType(visual, type);
        if (foundElement != null) break;
      }
      return foundElement;
    }

    private SortedSet<ScanedItem> GetOrdered(SortedSet<ScanedItem> scanedItems) {
      return new SortedSet<ScanedItem>(scanedItems.AsParallel().OrderBy(i => i.Resolved).ThenBy(i => i.Status.IsRebootType()).ThenBy(i => i.Path));
    }

    /// <summary>
    /// From a checkbox, copies its selection to every entry for the same item: browser-type entries
    /// match with IsEqual, others by MainPath, so threats in one file toggle together. Every call
    /// then recounts the selection and enables the buttons when at least one item is selected.
    /// </summary>
    private void listItemCheckBoxClick(object sender, EventArgs e) {
      if (sender is CheckBox checkBox) {
        ScanedItem scanedItem = (ScanedItem)checkBox.DataContext;
        DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(i => i.Type.IsBrowserType() ? i.IsEqual(scanedItem) : i.MainPath.Equals(scanedItem.MainPath)).ForEach(i => i.Selected = scanedItem.Selected);
        this.chkStatusHeader.Unchecked -= this.unSelectAll;
        this.chkStatusHeader.Checked -= this.selectAll;
        // The header shows checked only when every threat is selected, and is set with its
        // handlers detached.
        this.chkStatusHeader.IsChecked = DataBaseControler.HistoryModel.ThreatsOnLastScan.All(t => t.Selected);
        this.chkStatusHeader.Unchecked += this.unSelectAll;
        this.chkStatusHeader.Checked += this.selectAll;
      }
      int selectedCount = DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(i => i.Selected).Count();
      this.SellectionInfo.Text = string.Empty;
      if (DataBaseControler.HistoryModel.ThreatsOnLastScan.Any()) this.SellectionInfo.Text = string.Format(ElreRo.Language.Resources.FilesSelectedNoSize, selectedCount, DataBaseControler.HistoryModel.ThreatsOnLastScan.Count);
      this.RemoveSelected.IsEnabled = selectedCount > 0;
      this.QuarantineSelected.IsEnabled = selectedCount > 0;
    }

    private void selectAll(object sender, EventArgs e) {
      // Select-all marks only fixable types, while unSelectAll clears every item; Refresh redraws
      // the checkboxes from the changed items.
      DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(i => i.Type.IsFixableType()).ForEach(i => i.Selected = true);
      CollectionViewSource.GetDefaultView(this.OndemandResultsList.ItemsSource).Refresh();
      this.listItemCheckBoxClick(null, null);
    }

    private void unSelectAll(object sender, EventArgs e) {
      foreach (var scanedItem in DataBaseControler.HistoryModel.ThreatsOnLastScan) scanedItem.Selected = false;
      CollectionViewSource.GetDefaultView(this.OndemandResultsList.ItemsSource).Refresh();
      this.listItemCheckBoxClick(null, null);
    }

    private void RemoveSelectedClicked() {
      this.DesinfectSelected(MessageType.RemoveRequest);
    }

    private void QuarantineSelectedClicked() {
      this.DesinfectSelected(MessageType.QuarantineAdd);
    }

    /// <summary>
    /// Sends the selected items for removal or quarantine and locks the screen until the next
    /// results arrive in OnDemandResultsReceived.
    /// </summary>
    private void DesinfectSelected(MessageType disinfectionType) {
      QuarantineControler.Desinfect(disinfectionType);
      this.waitingForQuarantine = true;
      this.WaitingForQuarantineChanged();
    }

    private void WaitingForQuarantineChanged() {
      this.RemovingItemsPanel.Visibility = this.waitingForQuarantine ? Visibility.Visible : Visibility.Collapsed;
      this.StartOver.IsEnabled = !this.waitingForQuarantine;
      this.RemoveSelected.IsEnabled = !this.waitingForQuarantine;
      this.QuarantineSelected.IsEnabled = !this.waitingForQuarantine;
      this.UpgradeToPremium.IsEnabled = !this.waitingForQuarantine;
      this.OndemandResultsList.IsEnabled = !this.waitingForQuarantine;
      this.ThreatsFoundContainer.IsEnabled = !this.waitingForQuarantine;
    }

    private void UpgradeClicked() {
      var mainWindow = MainWindow.Instance();
      mainWindow?.ShowUpgrateTopremiumScreen(mainWindow.OnDemandScanTabItem);
    }

    private void StartOverClicked() {
      // Confirmation is asked only when unresolved threats remain; otherwise start over runs
      // directly.
      if (DataBaseControler.HistoryModel.AllThreatsResolved()) this.StartOverAction();
      else {
        PopUpModel args = new PopUpModel {
          Status = NotificationStatus.Warning, Description = ElreRo.Language.Resources.UnresolvedThreatsDescription, Title = ElreRo.Language.Resources.UnresolvedThreats, Button1Title = ElreRo.Language.Resources.Yes, Button1Action = this.StartOverAction, Button2Title = ElreRo.Language.Resources.No, Height = 240
        };
        MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(args));
      }
    }

    private void StartOverAction() {
      // Evaluated before items are marked resolved, because marking would make ShouldShowSummary
      // return false.
      bool showSummary = this.ShouldShowSummary();
      // Unresolved threats become resolved with status Ignored, so the history no longer blocks
      // ReadyForScan.
      foreach (ScanedItem scanedItem in DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(t => !t.Resolved)) {
        scanedItem.Resolved = true;
        scanedItem.Status = StatusType.Ignored;
      }
      this.setThreatsFoundCircleColor(false);
      this.setSuspiciousFoundCircleColor(false);
      // Tells the next results handler to skip the no-malware popup.
      DataBaseControler.HistoryModel.StartOverLastScan = true;
      if (showSummary) this.ShowSummaryPopUp(DataBaseControler.HistoryModel);
      else if (MainWindow.Instance()?.IsOndemandScreenOpen() ?? false) MainWindow.Instance()?.ShowDashboard();
      // Queues the changed history to be saved through the debounce timer, which also requests the
      // refreshed results.
      this.RequestOndemandResults(DataBaseControler.HistoryModel);
    }

    /// <summary>
    /// True only when threats exist and none of them is resolved yet. Example: three unresolved
    /// threats give true; after one is removed, false.
    /// </summary>
    private bool ShouldShowSummary() {
      if (DataBaseControler.HistoryModel.ThreatsOnLastScan.Any()) {
        if (DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(t => t != null).Any(t => t.Resolved)) {
          return false;
        }
        return true;
      }
      return false;
    }
    private void ShowSummaryPopUp(HistoryModel historyModel) {
      if (historyModel.ThreatsOnLastScan.Any()) {
        // The summary panel receives a clone of the history together with the main window's
        // restart action.
        var summaryPanel = new OnDemandSummaryPanel(historyModel.Clone(), MainWindow.Instance().RestartPC);
        MainWindow.Instance()?.ShowPopUpPanel(summaryPanel);
      }
    }

    private void RowClicked(object sender, MouseButtonEventArgs e) {
      if (sender is Border border) {
        if (border.Tag is ScanedItem scanedItem) {
          // Only unresolved RESOLVE rows, and unresolved File rows that have a quarantine status,
          // open the detail panel. Border_MouseEnter uses the same test for the hand cursor.
          if (scanedItem.Type == TypeType.RESOLVE && !scanedItem.Resolved) {
            // The detail panel gets a clone of the item rather than the list's instance.
            UnresolvedThreatPanel popUpPanel = new UnresolvedThreatPanel(scanedItem.Clone());
            MainWindow.Instance()?.ShowPopUpPanel(popUpPanel);
          }
          else if (scanedItem.Type == TypeType.File && scanedItem.QuarStatus != QuarStatus.QUAR_ERROR_NONE && !scanedItem.Resolved) {
            UnresolvedThreatPanel popUpPanel = new UnresolvedThreatPanel(scanedItem.Clone());
            MainWindow.Instance()?.ShowPopUpPanel(popUpPanel);
          }
        }
      }
    }

    private void Border_MouseEnter(object sender, MouseEventArgs e) {
      if (sender is Border border) {
        if (border.Tag is ScanedItem scanedItem) {
          if (scanedItem.Type == TypeType.RESOLVE && !scanedItem.Resolved) border.Cursor = Cursors.Hand;
          else if (scanedItem.Type == TypeType.File && scanedItem.QuarStatus != QuarStatus.QUAR_ERROR_NONE && !scanedItem.Resolved) border.Cursor = Cursors.Hand;
        }
      }
      // Handled stays false, so other MouseEnter handlers on the route still run.
      e.Handled = false;
    }

    private void CheckBox_MouseEnter(object sender, MouseEventArgs e) {
      // Every checkbox shows the hand cursor on hover, regardless of item state.
      if (sender is CheckBox cbk) cbk.Cursor = Cursors.Hand;
    }
    #endregion
  }
}

/*
 * Drives the anti-malware definitions update section of the settings screen from events raised by
 * DataBaseControler and UpdateControler. The constructor subscribes the handlers and stores the
 * panel in Instance. Most handlers marshal onto the UI thread through Dispatcher.InvokeAsync and
 * then switch between an idle view and an in-progress view via ShowDefUpdateInProgress. Status
 * text is written both to the shared SettingsModel.UpdateModel and straight to VirusDefState.
 * Engine info that arrives while the station is idle can start an automatic RequestUpdate,
 * throttled by _lastUpdateRequest, and the update-available notification is throttled by
 * _defUpdateAvailbaleShow.
 */
using System;
using System.ComponentModel;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Controllers;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Windows;
using ElreRo.UserControls.Controls;
using ElreRo.Common;
using ElreRo.Common.Enums;
using System.Windows.Controls;



namespace ElreRo.UserControls.Panels
{
	public partial class SettingsVirusUpdatePanel : UserControl
	{
		/// <summary>
		/// Holds the most recently constructed panel; each construction overwrites it.
		/// </summary>
		public static SettingsVirusUpdatePanel Instance;
		/// <summary>
		/// Time the update-available notification was last opened; MinValue means never, so the
		/// first one-hour check in UpdateAvailableReceived passes.
		/// </summary>
		private DateTime _defUpdateAvailbaleShow = DateTime.MinValue;
		/// <summary>
		/// Time of the last automatic StartUpdate from RequestUpdate; reset to MinValue when
		/// UpdateType changes so the 1.5-hour throttle does not hold back a request for the new
		/// type.
		/// </summary>
		private DateTime _lastUpdateRequest = DateTime.MinValue;

		public SettingsVirusUpdatePanel()
		{
			InitializeComponent();
			DefUpdateBtn.MouseUp += (s, e) => DefUpdateBtn_Click();
			DefCancelUpdateBtn.MouseUp += (s, e) => Cancel_Definitions_Update_Click();
			DataBaseControler.SettingsReceived += SettingsModelUpdated;
			UpdateControler.EngineInfoReceived += EngineInfoReceived;
			UpdateControler.UpdateNotAvailableReceived += UpdateNotAvailableReceived;
			UpdateControler.UpdateFinishedReceived += UpdateFinishedReceived;
			UpdateControler.InstallingUpdatesReceived += InstallingUpdatesReceived;
			UpdateControler.ProgressReceived += ProgressReceived;
			UpdateControler.UpdateAvailableReceived += UpdateAvailableReceived;
			IsVisibleChanged += SettingsVirusUpdatePanel_IsVisibleChanged;
		
			Instance = this;
		}

		private void SettingsVirusUpdatePanel_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Only the transition to visible refreshes the text; for AntiMalware a fixed resource
			// string is shown instead of the stored state.
			if ((bool)e.NewValue)
			{
				if (DataBaseControler.SettingsModel.UpdateType == UpdateType.AntiMalware)
				{
					VirusDefState.Text = ElreRo.Language.Resources.AntiMalwareDefinitionsUpdate;
				} else
				{
					VirusDefState.Text = DataBaseControler.SettingsModel.UpdateModel.VirusDefState;
				}

			}
		}

		public void SettingsModelUpdated(object sender, EventArgs eventArgs)
		{
			Dispatcher.InvokeAsync(() =>
			{
				// The null check binds the model and subscribes to PropertyChanged once, even if
				// settings are received several times.
				if (DataContext == null)
				{
					DataContext = DataBaseControler.SettingsModel;
					DataBaseControler.SettingsModel.PropertyChanged += Model_PropertyChanged;
				}
			});
		}

	
		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				// Clearing _lastUpdateRequest lets the next qualifying engine-info event request
				// an update at once instead of waiting out the throttle.
				if (e?.PropertyName == "UpdateType")
				{
					_lastUpdateRequest = DateTime.MinValue;
				}
			});
		}

		internal void EngineInfoReceived(object sender, EventArgs e)
		{
			// Engine info is acted on only when the station status is Stoped (idle); in any other state
			// the UI is left unchanged.
			if (UpdateControler.StationStatus != StationStatus.Stoped)
			{
				return;
			}
			Dispatcher.InvokeAsync(() =>
			{
				ShowDefUpdateInProgress(false);
				var engInfo = UpdateControler.EngineInfoModel.EngineInfo;
				if (engInfo != null)
				{
					DefUpdateProgressBar.Value = 0;
					DefUpdateBtn.IsEnabled = true;
					DefUpdateTypeRadio.IsEnabled = true;
				
				}

				// An automatic request is considered when there is no engine info or its
				// UpdateTime is over five hours old; updated at 08:00 and checked at 13:30 gives
				// 5.5 hours, so RequestUpdate runs, subject to its own checks.
				if (engInfo == null || (DateTime.Now - engInfo.UpdateTime).TotalHours > 5)
				{
					RequestUpdate();
				}

				// HandleEngineInfo runs after RequestUpdate, so the date and count still reflect
				// the current engine info when a new update has just been started.
				HandleEngineInfo(UpdateControler.EngineInfoModel);
		

			});
		}

		internal void UpdateNotAvailableReceived(object sender, EventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				DataBaseControler.SettingsModel.UpdateModel.VirusDefState = ElreRo.Language.Resources.AntiMalwareDefinitionsDatabaseIsUpToDate;
				VirusDefState.Text = DataBaseControler.SettingsModel.UpdateModel.VirusDefState;
				ShowDefUpdateInProgress(false);
				DefUpdateProgressBar.Value = 0;
				DefUpdateBtn.IsEnabled = true;
				DefUpdateTypeRadio.IsEnabled = true;
			});
		}

		internal void UpdateFinishedReceived(object sender, EventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{

				// UpdateFinished also hides the progress view; HandleEngineInfo then sets the
				// date, count and up-to-date text when engine info is present.
				ShowDefUpdateInProgress(false);
				UpdateFinished();
				HandleEngineInfo(UpdateControler.EngineInfoModel);

			});
		}

		internal void InstallingUpdatesReceived(object sender, EventArgs e)
		{
			// Only the model state is written here; VirusDefState is refreshed by later handlers
			// or when the panel becomes visible.
			DataBaseControler.SettingsModel.UpdateModel.VirusDefState = ElreRo.Language.Resources.InstallingUpdates;
		}

		internal void ProgressReceived(object sender, EventArgs e)
		{
			if (UpdateControler.StationStatus != StationStatus.Started)
			{
				return;
			}
			Dispatcher.InvokeAsync(() =>
			{
				ShowDefUpdateInProgress(true);
				// Cancel is enabled only when VirusDefCount is non-zero, the same rule
				// DefUpdateBtn_Click uses.
				DefCancelUpdateBtn.IsEnabled = DataBaseControler.SettingsModel.UpdateModel.VirusDefCount != 0;
				DefUpdateProgressBar.Value = UpdateControler.UpdateProgressModel.Progress;
				DefUpdateBtn.IsEnabled = false;
				DefUpdateTypeRadio.IsEnabled = false;
				DataBaseControler.SettingsModel.UpdateModel.VirusDefState = ElreRo.Language.Resources.UpdatingAntiMalwareDatabasePleaseWait;
				VirusDefState.Text = DataBaseControler.SettingsModel.UpdateModel.VirusDefState;
		
			});
		}

		internal void UpdateAvailableReceived(object sender, EventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				DataBaseControler.SettingsModel.UpdateModel.VirusDefState = ElreRo.Language.Resources.AntiMalwareDefinitionsDatabaseUpdateIsAvailable;
				VirusDefState.Text = DataBaseControler.SettingsModel.UpdateModel.VirusDefState;
				ShowDefUpdateInProgress(false);
				DefUpdateProgressBar.Value = 0;
				DefUpdateBtn.IsEnabled = true;
				DefUpdateTypeRadio.IsEnabled = true;
			
				// The notification is offered only for the EnginesOnly type; for other types the
				// panel refresh above is all that happens.
				if (DataBaseControler.SettingsModel.UpdateType != UpdateType.EnginesOnly)
				{
					return;
				}

				// Suppressed in game mode and within an hour of the last one; shown at 10:00, an
				// event at 10:40 is dropped and one at 11:05 opens a new notification.
				if (DataBaseControler.SettingsModel.GameMode || (DateTime.Now - _defUpdateAvailbaleShow).TotalHours < 1)
				{
					return;
				}

				var notification = new NotificationMsg
				{
					Text = ElreRo.Language.Resources.AntiMalwareDefinitionsDatabaseUpdateIsAvailable + " " + ElreRo.Language.Resources.UpdateNowQuestion,
					Description = ElreRo.Language.Resources.UpdateAvailableManual,
					Btn2Action = () => DefUpdateBtn_Click(),
					Btn2Title = ElreRo.Language.Resources.Update,
					Btn1Action = () => MainWindow.Instance()?.OpenSettingsScreenUpdatePanel(),
					Btn1Title = ElreRo.Language.Resources.Settings,
					NotificationStatus = NotificationStatus.UpdateAvailable,
					Width = 450
				};
				_defUpdateAvailbaleShow = DateTime.Now;
				NotificationWindowPool.Instance.Open(notification);
			
			});
		}

		/// <summary>
		/// The icon, progress bar and cancel button are shown or hidden together, and the update
		/// button always takes the opposite state.
		/// </summary>
		private void ShowDefUpdateInProgress(bool show)
		{
			UpdateIcon.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			DefUpdateProgressBar.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			DefCancelUpdateBtn.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
			DefUpdateBtn.Visibility = show ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
		}

		private void UpdateFinished()
		{
			ShowDefUpdateInProgress(false);
			DefUpdateProgressBar.Value = 0;
			DefUpdateBtn.IsEnabled = true;
			DefUpdateTypeRadio.IsEnabled = true;
			DataBaseControler.SettingsModel.UpdateModel.ButtonCaption = ElreRo.Language.Resources.CheckForUpdates;
		}

		private void HandleEngineInfo(EngineInfoResponse engInfo)
		{
			// Both the response and its EngineInfo must be present to report a date and count;
			// otherwise the never-checked text is shown, the count is zeroed, which keeps cancel
			// disabled on the next start, and the state text is left as it was.
			if (engInfo != null && engInfo.EngineInfo != null)
			{
				// LastUpdate is a format string taking the short date and the short time as its
				// two arguments.
				DataBaseControler.SettingsModel.UpdateModel.VirusDefDate = string.Format(ElreRo.Language.Resources.LastUpdate, engInfo.EngineInfo.UpdateTime.ToShortDateString(), engInfo.EngineInfo.UpdateTime.ToShortTimeString());
				DataBaseControler.SettingsModel.UpdateModel.VirusDefCount = engInfo.EngineInfo.SignaturesCount;
				DataBaseControler.SettingsModel.UpdateModel.VirusDefState = ElreRo.Language.Resources.AntiMalwareDefinitionsDatabaseIsUpToDate;
				VirusDefState.Text = DataBaseControler.SettingsModel.UpdateModel.VirusDefState;

			} else
			{
				DataBaseControler.SettingsModel.UpdateModel.VirusDefDate = ElreRo.Language.Resources.LastCheckForAntiMalwareDefinitionsDatabaseUpdatesNever;
				DataBaseControler.SettingsModel.UpdateModel.VirusDefCount = 0;

			}
			VirusDefDate.Text = DataBaseControler.SettingsModel.UpdateModel.VirusDefDate;
		}



		public void DefUpdateBtn_Click()
		{
			VirusDefState.Text = ElreRo.Language.Resources.Analyzing;
			DataBaseControler.SettingsModel.UpdateModel.ButtonCaption = ElreRo.Language.Resources.CheckForUpdates;
			DefUpdateProgressBar.Value = 0;
			DefUpdateBtn.IsEnabled = false;
			DefUpdateTypeRadio.IsEnabled = false;
			DefCancelUpdateBtn.IsEnabled = DataBaseControler.SettingsModel.UpdateModel.VirusDefCount != 0;
			ShowDefUpdateInProgress(true);
			// The bar is hidden again after ShowDefUpdateInProgress(true), so only the icon and
			// cancel button show while Analyzing; ProgressReceived brings the bar back once
			// progress arrives.
			DefUpdateProgressBar.Visibility = System.Windows.Visibility.Collapsed;
			// User-started updates request AntiMalware whatever UpdateType is configured.
			UpdateControler.StartUpdate(UpdateType.AntiMalware);
		}

		public void Cancel_Definitions_Update_Click()
		{
			VirusDefState.Text = ElreRo.Language.Resources.Stopping;
			DataBaseControler.SettingsModel.UpdateModel.ButtonCaption = ElreRo.Language.Resources.CheckForUpdates;
			DefUpdateProgressBar.Visibility = System.Windows.Visibility.Collapsed;
			DefUpdateProgressBar.Value = 0;
			// The controls stay disabled after stopping until a later UpdateControler event, such
			// as UpdateFinishedReceived, re-enables them.
			DefUpdateBtn.IsEnabled = false;
			DefUpdateTypeRadio.IsEnabled = false;
			UpdateIcon.Visibility = System.Windows.Visibility.Visible;
			UpdateControler.StopUpdate();
		}

		private void RequestUpdate()
		{
			// No automatic requests are made in game mode, or for the AntiMalware and None types.
			// AntiMalware updates start only from DefUpdateBtn_Click.
			if (DataBaseControler.SettingsModel.GameMode || DataBaseControler.SettingsModel.UpdateType == UpdateType.AntiMalware || DataBaseControler.SettingsModel.UpdateType == UpdateType.NotDefined)
			{
				return;
			}

			// At most one automatic request per 1.5 hours: a request at 09:00 blocks further ones
			// until 10:30.
			if ((DateTime.Now - _lastUpdateRequest).TotalHours < 1.5)
			{
				return;
			}
			var type = DataBaseControler.SettingsModel.UpdateType;
			if (type == UpdateType.AntiMalware)
			{
				type = UpdateType.EnginesOnly;
			}

			UpdateControler.StartUpdate(type);

			_lastUpdateRequest = DateTime.Now;

		}
	}
}

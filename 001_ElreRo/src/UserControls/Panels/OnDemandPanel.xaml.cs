/*
 * A WPF panel that lets the user choose a quick, full or custom scan, start it from one button,
 * and see definition-update progress, signature info and the last scan date. A one-shot one-second
 * timer polls OnDemandScreen.Instance on the UI dispatcher, restyles the scan button from the
 * screen's status and locks or unlocks the scan-type radios. UpdateControler events, subscribed in
 * the constructor, are marshalled to the dispatcher to toggle the updating indicator and fill the
 * engine fields. The static Instance points at the most recently constructed panel so other code
 * can query or drive the custom-scan radio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Controllers;
using ElreRo.Enums;
using ElreRo.Helpers;
using ElreRo.Language;
using ElreRo.UserControls.Controls;
using ElreRo.UserControls.Screens;
using ElreRo.Windows;
using Timer = System.Timers.Timer;
using LanguageResources = ElreRo.Language.Resources;

namespace ElreRo.UserControls.Panels
{
	public partial class OnDemandPanel 
	{
		/// <summary>
		/// Serializes Scan_Button_Click, so two clicks cannot build and submit scan models at the
		/// same time.
		/// </summary>
		private readonly object _userActionLock = new object();

		private Timer _timer;
		/// <summary>
		/// Assigned at the end of the constructor, so it always refers to the last panel created.
		/// </summary>
		public static OnDemandPanel Instance;

		public OnDemandPanel()
		{
			InitializeComponent();
			ScanButtonNew.MouseUp += (s, e) => Scan_Button_Click();

			// Polling begins before the update events are subscribed; the first tick arrives one
			// second later.
			StartTimer();
			UpdateControler.EngineInfoReceived += EngineInfoReceived;
			UpdateControler.UpdateNotAvailableReceived += UpdateNotAvailableReceived;
			UpdateControler.UpdateFinishedReceived += UpdateFinishedReceived;
			UpdateControler.InstallingUpdatesReceived += InstallingUpdatesReceived;
			UpdateControler.ProgressReceived += ProgressReceived;
			UpdateControler.UpdateAvailableReceived += UpdateAvailableReceived;

			Instance = this;
		}

		private void StartTimer()
		{
			_timer = new Timer
			{
				Interval = 1000
			};
			_timer.Elapsed += timer_Elapsed;
			// Each Start yields a single Elapsed; timer_Elapsed starts the timer again, so there
			// is never more than one pending tick.
			_timer.AutoReset = false;
			_timer.Start();
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Elapsed runs on a pool thread; once the application is gone this returns without
			// restarting the timer, which ends the polling.
			if (Application.Current == null) return;
			TryCatch.Exec(() =>
			{
				// InvokeAsync only queues the UI work, so the restart callback can run before this
				// block has executed.
				Application.Current.Dispatcher.InvokeAsync(() =>
				{
					if (OnDemandScreen.Instance == null) return;

					// Only the Ready status unlocks the radios; Updating, Scaning and ResultsReady
					// keep them disabled.
					bool isLocked = true;
					switch (OnDemandScreen.Instance.OnDemandScreenStatus)
					{
						case OnDemandScreenStatus.Ready:
							ScanButtonNew.ButtonStyle = CcButtonStyle.Blue;
							// Without premium features the text stays Start Scan even when the
							// custom radio is checked.
							if (DataBaseControler.SettingsModel?.IsPremiumFeaturesAvailable() == true)
							{
								ScanButtonNew.Text = CustomScanRadio.IsChecked == true ? LanguageResources.SelectFolderToScan : LanguageResources.StartScan;
							}
							else
							{
								ScanButtonNew.Text = LanguageResources.StartScan;
							}

							isLocked = false;
							ScanButtonNew.ShowBusy = false;
							break;
						case OnDemandScreenStatus.Updating:
							ScanButtonNew.Text = LanguageResources.UpdatingDefinitions;
							ScanButtonNew.ButtonStyle = CcButtonStyle.Blue;
							ScanButtonNew.ShowBusy = true;
							break;
						case OnDemandScreenStatus.Scaning:
							if (OndemandControler.Model.Scheduled)
							{
								ScanButtonNew.Text = LanguageResources.ScheduledScanInProgress;
							}
							else
							{
								// A null scan type becomes the enum default; a value not matched
								// below leaves the previous text in place.
								switch (OnDemandScreen.Instance.GetScanType().GetValueOrDefault())
								{
									case OndemandScanType.Quick:
										ScanButtonNew.Text = LanguageResources.QuickScanInProgress;
										break;
									case OndemandScanType.Full:
										ScanButtonNew.Text = LanguageResources.FullSystemScanInProgress;
										break;
									case OndemandScanType.Custom:
										ScanButtonNew.Text = LanguageResources.CustomScanInProgress;
										break;
									default:
										break;
								}
							}

							ScanButtonNew.ButtonStyle = CcButtonStyle.Blue;
							ScanButtonNew.ShowBusy = true;
							break;
						case OnDemandScreenStatus.ResultsReady:
							ScanButtonNew.Text = LanguageResources.ResolveFoundIssues;
							ScanButtonNew.ButtonStyle = CcButtonStyle.White;
							ScanButtonNew.ShowBusy = false;
							break;
					}

					// Settings that are not ready lock the radios even while the status is Ready.
					if (!DataBaseControler.SettingsModel.IsReady())
					{
						isLocked = true;
					}

					// AllowDrop doubles as the custom-scan enabled flag that IsCustomScanEnabled
					// reads.
					CustomScanRadio.AllowDrop = !isLocked;
					QuickScanRadio.IsEnabled = !isLocked;
					FullScanRadio.IsEnabled = !isLocked;
					CustomScanRadio.IsEnabled = !isLocked;
					if (isLocked)
					{
						// While locked, every tick forces the radio selection back to the scan
						// type the screen reports.
						SelectPropRadioFromScreen();
					}
				});
			}, null, () => { _timer.Start(); });
		}

		private void SelectPropRadioFromScreen()
		{
			switch (OnDemandScreen.Instance.GetScanType().GetValueOrDefault())
			{
				case OndemandScanType.Quick:
					QuickScanRadio.IsChecked = true;
					break;
				case OndemandScanType.Full:
					FullScanRadio.IsChecked = true;
					break;
				case OndemandScanType.Custom:
					CustomScanRadio.IsChecked = true;
					break;
			}
		}

		public bool IsCustomScanEnabled()
		{
			return CustomScanRadio.AllowDrop;
		}

		/// <summary>
		/// Checking stores the previously selected type in Tag; unchecking restores it. Example:
		/// with Full checked, true sets Tag to Full and checks custom, then false re-checks Full
		/// and clears Tag. A Tag of Custom or null re-checks nothing.
		/// </summary>
		public void CheckCustomScanRadio(bool check)
		{
			if (check)
			{
				CustomScanRadio.Tag = QuickScanRadio.IsChecked == true
					? OndemandScanType.Quick
					: FullScanRadio.IsChecked == true
						? OndemandScanType.Full
						: OndemandScanType.Custom;
				CustomScanRadio.IsChecked = check;
			}
			else
			{
				if (CustomScanRadio.Tag is OndemandScanType radio)
				{
					if (radio == OndemandScanType.Quick) QuickScanRadio.IsChecked = true;
					else if (radio == OndemandScanType.Full) FullScanRadio.IsChecked = true;
				}

				CustomScanRadio.Tag = null;
			}
		}

		#region Privates

		/// <summary>
		/// In Ready status builds a model from the radios and hands it to the screen, navigating
		/// there only if ScanModel returns true. In Updating or ResultsReady it only navigates;
		/// during a scan it does nothing.
		/// </summary>
		private void Scan_Button_Click() 
		{

			lock (_userActionLock)
			{
				if (!DataBaseControler.SettingsModel.IsReady()) return;
				if (OnDemandScreen.Instance.OnDemandScreenStatus == OnDemandScreenStatus.Ready)
				{
					// Stays Custom with no paths if no radio is checked.
					OnDemandModel basicModel = new OnDemandModel {ScanType = OndemandScanType.Custom};
					if (QuickScanRadio.IsChecked == true)
					{
						basicModel.ScanType = OndemandScanType.Quick;
					}
					else if (FullScanRadio.IsChecked == true)
					{
						basicModel.ScanType = OndemandScanType.Full;
					}
					else if (CustomScanRadio.IsChecked == true)
					{
						List<String> selectedFolders = FolderSelector.GetMultiFolder();
						// An empty folder selection cancels the scan without changing any state.
						if (!selectedFolders.Any()) return;
						
						basicModel.Paths.AddRange(selectedFolders);
					}


					if (OnDemandScreen.Instance.ScanModel(basicModel))
					{
						MainWindow.Instance()?.ShowOndemandScreen();
					}
						
				}
				else if (OnDemandScreen.Instance.OnDemandScreenStatus != OnDemandScreenStatus.Scaning)
				{
					MainWindow.Instance()?.ShowOndemandScreen();
				}
			}
		}

		private void UpdatingGif_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			MainWindow.Instance()?.OpenSettingsScreenUpdatePanel();
		}

		private void PremiumFeatureClicked(object sender, EventArgs e)
		{
			
			// Premium users get no popup; for others the sender picks the tracked event, with
			// UnlockFullScan covering any sender not matched.
			if (DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable()) return;

			TrackEvent trackEvent = TrackEvent.UnlockFullScan;
			if (sender == CustomScanRadio)
			{
				trackEvent = TrackEvent.UnlockCustomScan;
			}
			else if (sender == FullScanRadio)
			{
				trackEvent = TrackEvent.UnlockFullScan;
			}

			AppCenterHelper.TrackEvent(trackEvent, null);

			var popupModel = PopUpHelper.GetPremiumPopup();
			
			popupModel.CloseAction = () =>
			{
				// Closing the popup moves the selection back to Quick.
				QuickScanRadio.IsChecked = true;
			};

			MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(popupModel), null);
		}
		#endregion

		#region Events

		internal void UpdateAvailableReceived(object sender, EventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				UpdatingGif.Visibility = Visibility.Collapsed;
				UpdatingText.Visibility = Visibility.Collapsed;
				// The gif was just collapsed, so this always shows the date; the expression keeps
				// date and gif mutually exclusive.
				SignatureDate.Visibility = (UpdatingGif.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
			});
		}

		internal void ProgressReceived(object sender, EventArgs e)
		{
			// Progress is shown only while the station reports Started, so late progress events
			// after an update are dropped.
			if (UpdateControler.StationStatus == StationStatus.Started)
			{
				Dispatcher.InvokeAsync(() =>
				{
					UpdatingGif.Visibility = Visibility.Visible;
					UpdatingText.Visibility = Visibility.Visible;
					// Progress is formatted with one decimal, e.g. 42.36 shows as "Updating
					// 42.4%".
					UpdatingText.Text = $@"{LanguageResources.Updating} {UpdateControler.UpdateProgressModel.Progress:F1}%";
					SignatureDate.Visibility = (UpdatingGif.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
				});
			}
		}

		internal void InstallingUpdatesReceived(object sender, EventArgs e)
		{
			// The same Started guard as progress, so the installing text is only set during an
			// active update.
			if (UpdateControler.StationStatus == StationStatus.Started)
			{
				Dispatcher.InvokeAsync(() =>
				{
					UpdatingText.Text = LanguageResources.InstallingUpdates;
				});
			}
		}


		internal void UpdateFinishedReceived(object sender, EventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				// Refreshes signature date and count only; the last scan date is left as it was.
				HandleVirusDefInfo(UpdateControler.EngineInfoModel);
			});
		}

		internal void UpdateNotAvailableReceived(object sender, EventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				UpdatingGif.Visibility = Visibility.Collapsed;
				UpdatingText.Visibility = Visibility.Collapsed;
				SignatureDate.Visibility = (UpdatingGif.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
			});
		}


		internal void EngineInfoReceived(object sender, EventArgs e)
		{
			// Engine info is rendered only once the station is Stoped, not mid-update.
			if (UpdateControler.StationStatus == StationStatus.Stoped)
			{
				Dispatcher.InvokeAsync(ShowEngineInfo);
			}
		}
		#endregion

		#region Helpers

		private void HandleVirusDefInfo(EngineInfoResponse engineInfoResponse)
		{
			UpdatingGif.Visibility = Visibility.Collapsed;
			UpdatingText.Visibility = Visibility.Collapsed;
			SignatureDate.Visibility = (UpdatingGif.Visibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;

			// A missing response or engine info shows "-" for the count and NA for the date.
			if (engineInfoResponse?.EngineInfo == null)
			{
				SignatureCount.Text = "-";
				SignatureDate.Text = LanguageResources.NA;
				return;
			}

			// Culture-dependent short date followed by long time.
			SignatureDate.Text = engineInfoResponse.EngineInfo.UpdateTime.ToShortDateString() + " " + engineInfoResponse.EngineInfo.UpdateTime.ToLongTimeString();
			SignatureCount.Text = $@"{engineInfoResponse.EngineInfo.SignaturesCount}";
		}

		private void ShowEngineInfo()
		{
			HandleVirusDefInfo(UpdateControler.EngineInfoModel);

			EngineInfoResponse engineInfo = UpdateControler.EngineInfoModel;
			// With no recorded scan date the panel reads NeverScanned.
			if (engineInfo != null && engineInfo.History.ScanDate.HasValue)
			{
				DateTime scanDate = engineInfo.History.ScanDate.Value;
				LastScanDate.Text = scanDate.ToShortDateString() + " " + scanDate.ToLongTimeString();
			}
			else
			{
				LastScanDate.Text = LanguageResources.NeverScanned;
			}
		}


		#endregion

		private void CustomScanRadio_OnDragOver(object sender, DragEventArgs e)
		{
			// Marks the drag as handled with a link effect; the radio takes drags only while
			// AllowDrop is true.
			e.Effects = DragDropEffects.Link;
			e.Handled = true;
		}

		private void CustomScanRadio_OnChecked(object sender, RoutedEventArgs e)
		{
			// Matches the timer's rule: only premium users see the folder-selection text.
			if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable()) return;

			ScanButtonNew.Text = LanguageResources.SelectFolderToScan;
		}

		private void CustomScanRadio_OnUnChecked(object sender, RoutedEventArgs e)
		{
			if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable()) return;
			ScanButtonNew.Text = LanguageResources.StartScan;
		}
	}
}

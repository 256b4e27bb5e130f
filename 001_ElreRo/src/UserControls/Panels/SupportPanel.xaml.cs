/*
 * Runs the support contact form, where the user fills in a WriteUsMessageModel, attaches files
 * within size limits and sends everything by email with optional debug data. The constructor binds
 * the model, keeps the send button tied to model validity and sets the attachment labels. Sending
 * swaps the form for the sent panel, builds a dictionary from the model and the scan history, and
 * mails it on a background task, clearing the model on the UI thread afterwards. The full
 * dictionary can also be viewed as JSON in a separate window.
 */
using ElreRo.Common.Entities;
using ElreRo.Common;
using ElreRo.Common.Extensions;
using System.Windows.Controls;
using ElreRo.Windows;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using System.Windows;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ElreRo.UserControls.Panels
{
	public partial class SupportPanel : UserControl
	{
		readonly WriteUsMessageModel _model;
		readonly List<HistoryModel> HistoryList;
		public SupportPanel(WriteUsMessageModel model, List<HistoryModel> historyList)
		{
			InitializeComponent();
			SendEmailBtn.MouseUp += (s, e) => SendMessage_ClickAsync();
			CloseBtn.MouseUp += (s, e) => Cancel_Click();
			attachmentInfo.MouseUp += (s, e) => BrowsFiles_Click();
			HistoryList = historyList;
			// The label shows the 10,000,000-byte per-file limit that BrowsFiles_Click uses,
			// formatted by ConvertBytesMinimized.
			attachmentInfo.Text = string.Format(ElreRo.Language.Resources.AttachAFile, (10_000_000L).ConvertBytesMinimized());
			MessageSendPanel.Visibility = System.Windows.Visibility.Collapsed;
			SupportForm.Visibility = System.Windows.Visibility.Visible;
			_model = model;
			SendEmailBtn.IsEnabled = false;
			txtEmail.BorderThickness = new Thickness(1);
			txtMessage.BorderThickness = new Thickness(1);
			// Border thickness 0 marks an invalid field and 1 a valid one; each border changes
			// only when its own property changes, while the send button follows whole-model
			// validity on every change.
			model.PropertyChanged += (s, e) =>
			{
				SendEmailBtn.IsEnabled = model.IsValid();
				if (e.PropertyName == nameof(WriteUsMessageModel.Email))
				{
					txtEmail.BorderThickness = new Thickness(model.IsValid(e.PropertyName) ? 1 : 0);
				}

				if (e.PropertyName == nameof(WriteUsMessageModel.Message))
				{
					txtMessage.BorderThickness = new Thickness(model.IsValid(e.PropertyName) ? 1 : 0);
				}
			};
			DataContext = _model;
			_model.EnableNotification = true;
			UpdateFileSelectionInfo();
		}

		async void SendMessage_ClickAsync()
		{
			MessageSendPanel.Visibility = System.Windows.Visibility.Visible;
			SupportForm.Visibility = System.Windows.Visibility.Collapsed;
			// The short delay lets the sent panel show before the debug info is gathered and the
			// send is queued.
			await Task.Delay(TimeSpan.FromSeconds(.2));
			sendEmail();
		}

		Dictionary<string, object> GetDebugInfo(bool full)
		{
			var debugInfo = _model.ToDictionary();
		

			// History is sorted newest scan first before conversion.
			debugInfo.Add("History", new Common.ModelTransfotmator.ModelTransformer().ToDictionary(HistoryList.OrderByDescending(h => h.ScanDate)));
			List<string> basicInfoKeys = new List<string>() { nameof(WriteUsMessageModel.Version), nameof(WriteUsMessageModel.Email), nameof(WriteUsMessageModel.Message), nameof(WriteUsMessageModel.Attachments), nameof(WriteUsMessageModel.Subject), nameof(WriteUsMessageModel.Name) };

			// Basic mode keeps only those listed keys that the model dictionary contains, so
			// History and other model fields are dropped and missing keys are skipped.
			if (!full)
			{
				Dictionary<string, object> debugInfoBasic = new Dictionary<string, object>();

				foreach (var key in basicInfoKeys)
				{
					if (debugInfo.ContainsKey(key))
					{
						debugInfoBasic.Add(key, debugInfo[key]);
					}
				}
				return debugInfoBasic;
			}

			return debugInfo;
		}

		private void sendEmail()
		{
			var info = GetDebugInfo(SendDebugInfoCheckbox.IsChecked.Value);
			// SendEmail runs off the UI thread, and the model is cleared through Dispatcher only
			// after it returns.
			Task.Run(() =>
			{
				new WebClient().SendEmail(info);
				Dispatcher.InvokeAsync(_model.Clear);
			});

		}
		void BrowsFiles_Click()
		{
			long maxSizeMailServerLimit = 20_000_000;
			long maxFileSize = 10_000_000;
			var size = _model.Attachments.Sum(f => new FileInfo(f).Length);
			var sizeRemaining = maxSizeMailServerLimit - size;

			// The total is capped at 20,000,000 bytes and each file at 10,000,000: with 14,000,000
			// attached, 6,000,000 remain and become the per-file limit; with 4,000,000 attached,
			// the per-file limit stays 10,000,000 and 16,000,000 remain in total.
			List<string> fileNames = Helpers.FolderSelector.GetFiles(sizeRemaining > maxFileSize ? maxFileSize : sizeRemaining, sizeRemaining);
			// An empty selection leaves the attachments and the label unchanged.
			if (!fileNames.Any())
			{
				return;
			}

			_model.Attachments.AddRange(fileNames);
			UpdateFileSelectionInfo();
		}
		void UpdateFileSelectionInfo()
		{
			if (_model.Attachments.Count == 0)
			{
				fileSelectionInfo.Text = ElreRo.Language.Resources.NoFileSelected;
				return;
			}
			if (_model.Attachments.Count == 1)
			{
				fileSelectionInfo.Text = ElreRo.Language.Resources.Selected + " " + Path.GetFileName(_model.Attachments.First());
				return;
			}

			fileSelectionInfo.Text = $"{_model.Attachments.Count} {ElreRo.Language.Resources.FilesSelected}";
		}

		void Cancel_Click()
		{
			// Closing hides the popup and discards what was entered.
			MainWindow.Instance()?.HidePopUpPanel();
			_model.Clear();
		}

		private void SendDebugInfo_MouseUp(object sender, MouseButtonEventArgs e)
		{
			var infoWin = new SuportInfoWin(GetDebugInfo(true).JsonSerialize(true));
			var owner = Application.Current.MainWindow;
			// Centres the info window over the main window using both windows' Width and Height.
			infoWin.Left = owner.Left + ((owner.Width / 2) - (infoWin.Width / 2));
			infoWin.Top = owner.Top + ((owner.Height / 2) - (infoWin.Height / 2));
			infoWin.Show();
		}
	}
}

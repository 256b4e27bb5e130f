/*
 * Panel with two buttons that open the big-files and duplicates screens through the main window,
 * each paired with a busy animation that follows its controller's station status. The constructor
 * hides both animations and subscribes to the controllers' static EnvelopeReceived events. Each
 * handler sets the visibility through Dispatcher.InvokeAsync, so the update always runs on the
 * panel's UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Controllers;
using ElreRo.Windows;

namespace ElreRo.UserControls.Panels {
	/// <summary>
	/// Interaction logic for DiscCleaningPanel.xaml
	/// </summary>
	public partial class DiscCleaningPanel: UserControl {
		public DiscCleaningPanel() {
			InitializeComponent();

			this.bigFilesBusyGif.Visibility = Visibility.Collapsed;
			this.duplicatesBusyGif.Visibility = Visibility.Collapsed;

			DuplicatesControler.EnvelopeReceived += this.DuplicatesEnvelopeReceived;
			BigFilesControler.EnvelopeReceived += this.BigFilesEnvelopeReceived;
		}

		private void BigFilesEnvelopeReceived(object sender, System.EventArgs e) =>
			Dispatcher.InvokeAsync(() => bigFilesBusyGif.Visibility = BigFilesControler.StationStatus == StationStatus.Started ? Visibility.Visible : Visibility.Collapsed);

		/// <summary>
		/// Duplicates counts as busy in both the Started and EnvelopeReceived states, while big
		/// files counts only Started.
		/// </summary>
		private void DuplicatesEnvelopeReceived(object sender, System.EventArgs e) =>
			Dispatcher.InvokeAsync(() => duplicatesBusyGif.Visibility = DuplicatesControler.StationStatus == StationStatus.Started || DuplicatesControler.StationStatus == StationStatus.EnvelopeReceived ? Visibility.Visible : Visibility.Collapsed);

		private void BigFiles_Button_Click(object sender, RoutedEventArgs e) {
			MainWindow.Instance().OpenBigFileScreen();
		}

		private void Duplicates_Button_Click(object sender, RoutedEventArgs e) {
			MainWindow.Instance().OpenDuplicatesScreen();
		}
	}
}

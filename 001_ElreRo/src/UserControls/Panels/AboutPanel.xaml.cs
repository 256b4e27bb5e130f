/*
 * Code-behind for the about panel: it fills both year fields with the current local year and the
 * version field from SystemData, hides the main window's pop-up on an image click, and sends
 * hyperlink clicks to UrlOpener.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using ElreRo.Common.Helpers;
using ElreRo.Common.SystemInfo;
using ElreRo.Windows;

namespace ElreRo.UserControls.Panels {
	/// <summary>
	/// Interaction logic for AboutPanel.xaml
	/// </summary>
	public partial class AboutPanel: UserControl {
		public AboutPanel() {
			InitializeComponent();

			this.yearField.Text = $"{DateTime.Now.Year}";
			this.yearField2.Text = $"{DateTime.Now.Year}";
			this.versionField.Text = SystemData.GetAppVersion();
		}

		private void Image_MouseUp(object sender, MouseButtonEventArgs e) {
			MainWindow.Instance()?.HidePopUpPanel();
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
			UrlOpener.TryOpenUrl(e.Uri.AbsoluteUri);
			// Marking the event handled stops WPF from running its own navigation after UrlOpener.
			e.Handled = true;
		}
	}
}

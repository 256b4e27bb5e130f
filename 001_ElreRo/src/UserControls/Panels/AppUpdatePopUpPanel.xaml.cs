/*
 * Shows an available update and reports the user's choice through a callback. The value is 0 for
 * update now, the chosen reminder key (minutes, or int.MaxValue for next restart) for a reminder,
 * and 15 if the panel is hidden before any choice. Every path clears the callback after calling
 * it, so a later path, such as the hide that follows a button click, reports nothing more.
 */
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Windows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanguageResources = ElreRo.Language.Resources;

namespace ElreRo.UserControls.Panels
{
    /// <summary>
    /// Interaction logic for AppUpdatePopUpPanel.xaml
    /// </summary>
    public partial class AppUpdatePopUpPanel : UserControl
    {
        /// <summary>
        /// Set to null after its first call, so the choice is reported at most once.
        /// </summary>
        private Action<int?> _callback;

        public AppUpdatePopUpPanel(AppUpdateModel model, Action<int?> callback)
        {
            this._callback = callback;

            this.InitializeComponent();
            this.UpdateNowBtn.MouseUp += (s, e) => this.UpdateNow_Click();
            this.RemindLaterBtn.MouseUp += (s, e) => this.RemindLater_Click();
            this.SetReminderBtn.MouseUp += (s, e) => this.SetReminder_Click();
            this.VersionText.Text = LanguageResources.Version + " " + model.Version;
            this.ReleaseDateText.Text = LanguageResources.Released + " " + model.ReleaseDate.ConvertToUTCDate().ToLongDateString();
            this.WhatsNewText.Text = model.ChangeLog;

            this.ReminderCombo.ItemsSource = new Dictionary<int, string> { { 15, LanguageResources.In15Min }, { 30, LanguageResources.In30Min }, { 60, LanguageResources.In1Hour }, { int.MaxValue, LanguageResources.NextRestart } };
            // Index 1 preselects the second listed entry, the 30-minute reminder.
            this.ReminderCombo.SelectedIndex = 1;

            // A hide with no earlier choice counts as a 15-minute reminder; after UpdateNow or
            // SetReminder the callback is already null.
            this.IsVisibleChanged += (s, e) => { if ((bool)e.NewValue == false) { this._callback?.Invoke(15); this._callback = null; } };
        }

        /// <summary>
        /// Only swaps the visible dock panels; nothing is reported until SetReminder or a hide.
        /// </summary>
        private void RemindLater_Click()
        {
            this.UpdateNowDockPanel.Visibility = Visibility.Collapsed;
            this.SetReminderDockPanel.Visibility = Visibility.Visible;
        }

        private void UpdateNow_Click()
        {
            this._callback?.Invoke(0);
            this._callback = null;
            MainWindow.Instance()?.HidePopUpPanel();
        }

        private void SetReminder_Click()
        {
            this._callback?.Invoke(((KeyValuePair<int, string>)this.ReminderCombo.SelectedItem).Key);
            this._callback = null;
            MainWindow.Instance()?.HidePopUpPanel();
        }
    }
}

/*
 * Lets the user set up a scheduled scan: frequency, scan type, start day and time, folders for a
 * Custom scan, and activation. It edits DataBaseControler.SettingsModel directly. Each
 * SettingsReceived event redraws the panel through ReatachScedulerScan, which unhooks the
 * selection handlers, loads the controls from the model, recomputes the start date and hooks the
 * handlers again. The handlers run the other way, from controls to the model. A null sender marks
 * a programmatic refresh, which leaves ScheduledScanEnabled untouched. A real sender comes from a
 * user edit, which ends with ScheduledScanEnabled set to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Controllers;
using ElreRo.Helpers;
using ElreRo.Windows;
using LanguageResources = ElreRo.Language.Resources;

namespace ElreRo.UserControls.Panels
{
    /// <summary>
    /// Interaction logic for SettingsScheduledScannPanel.xaml
    /// </summary>
    public partial class SettingsScheduledScannPanel : UserControl
    {
        /// <summary>
        /// Rows for the paths grid. It is a plain List, so the grid gets no change notices and
        /// ReatachScedulerScan must refresh its view after rebuilding it.
        /// </summary>
        private readonly List<ListItem> _scheduledScanPaths = new List<ListItem>();

        public SettingsScheduledScannPanel()
        {
            InitializeComponent();
            ScheduledScanActivation.MouseUp += (s, e) => ScheduledScanActivationButtonContainer_OnMouseUp();
            AddScheduledScanBtn.MouseUp += (s, e) => AddScheduledScan_Click();

            ScheduledScanPathsGrid.ItemsSource = _scheduledScanPaths;

            // From here the panel stays empty until the first SettingsReceived event arrives.
            DataBaseControler.SettingsReceived += SettingsModelUpdated;
        }

        public void SettingsModelUpdated(object sender, EventArgs eventArgs)
        {
            // WPF controls may only be touched on their dispatcher thread, so the update is queued
            // there and this handler returns before it runs.
            Dispatcher.InvokeAsync(() =>
            {
                // DataContext is null only on the first call, so the binding and the combo item
                // sources are set once. Later calls only reload the selections.
                if (DataContext == null)
                {
                    DataContext = DataBaseControler.SettingsModel;
                    ScheduledScanFrequencyCombo.ItemsSource = DataBaseControler.SettingsModel.ScheduledScan.ScheduledScanFrequencyStore;
                    ScheduledScanTypeCombo.ItemsSource = DataBaseControler.SettingsModel.ScheduledScan.ScheduledScanScanTypeStore;
                    ScheduledScanStartTime.ItemsSource = DataBaseControler.SettingsModel.ScheduledScan.ScheduledScanStartTime;
                }

                ReatachScedulerScan();
            });
        }

        private void ReatachScedulerScan()
        {
            // Setting values below would otherwise raise these handlers with a real sender, which
            // would set ScheduledScanEnabled to false and rewrite StartDate. The start-time combo
            // shares the start-day handler.
            ScheduledScanFrequencyCombo.SelectionChanged -= ScheduledScanFrequency_SelectionChanged;
            ScheduledScanStartDay.SelectionChanged -= ScheduledScanStartDay_SelectionChanged;
            ScheduledScanStartTime.SelectionChanged -= ScheduledScanStartDay_SelectionChanged;

            ScheduledScanFrequencyCombo.SelectedValue = DataBaseControler.SettingsModel.ScheduledScan.Frequency;
            ScheduledScanTypeCombo.SelectedValue = DataBaseControler.SettingsModel.ScheduledScan.ScanType;

            _scheduledScanPaths.Clear();
            _scheduledScanPaths.AddRange(DataBaseControler.SettingsModel.ScheduledScan.Paths.Select(p => new ListItem { Path = p }));
            // Needed because adding to the plain list does not tell the grid to redraw.
            CollectionViewSource.GetDefaultView(ScheduledScanPathsGrid.ItemsSource).Refresh();

            // Matches only the hour and minute, because StartDate holds the full date of the next
            // run. If no entry matches, FirstOrDefault gives the default pair.
            var kvp = DataBaseControler.SettingsModel.ScheduledScan.ScheduledScanStartTime.FirstOrDefault(kv => kv.Key.Hour == DataBaseControler.SettingsModel.ScheduledScan.StartDate.Hour && kv.Key.Minute == DataBaseControler.SettingsModel.ScheduledScan.StartDate.Minute);
            ScheduledScanStartTime.SelectedItem = kvp;

            // Reuses the frequency handler to set which controls are enabled and to recompute
            // StartDate. The null sender keeps it from changing ScheduledScanEnabled and makes the
            // start day come from SelectionBoxItem.
            ScheduledScanFrequency_SelectionChanged(null, null);
            // The folder picker and the grid are shown only for Custom scans. The empty-list
            // message appears only when a Custom scan has no folders.
            AddPathContainer.Visibility = DataBaseControler.SettingsModel.ScheduledScan.ScanType == OndemandScanType.Custom ? Visibility.Visible : Visibility.Collapsed;
            ScheduledScanPathsGrid.Visibility = AddPathContainer.Visibility;
            if(DataBaseControler.SettingsModel.ScheduledScan.ScanType == OndemandScanType.Custom)
            {
                ScheduledScanPathsEmptyMessage.Visibility = _scheduledScanPaths.Any() ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                ScheduledScanPathsEmptyMessage.Visibility = Visibility.Collapsed;
            }


            if (DataBaseControler.SettingsModel.ScheduledScan.Frequency == ScheduledScanFrequency.Never)
            {
                ScheduledScanPathsDescription.Text = LanguageResources.SelectScanFrequencyScanTypeAndTheTimeWhenTheScanShouldStart;
            }
            else
            {
                switch (DataBaseControler.SettingsModel.ScheduledScan.ScanType)
                {
                    case OndemandScanType.Quick:
                        ScheduledScanPathsDescription.Text = LanguageResources.QuickScan + " - " + LanguageResources.QuickScanDescription;
                        break;
                    case OndemandScanType.Full:
                        ScheduledScanPathsDescription.Text = LanguageResources.FullSystemScan + " - " + LanguageResources.FullSystemScanDescription;
                        break;
                    case OndemandScanType.Custom:
                        ScheduledScanPathsDescription.Text = LanguageResources.CustomScan + " - " + LanguageResources.CustomScanDescription;
                        break;
                }
            }

            // Without premium, a stored scan type other than Quick is reset to Quick in the model
            // and the settings are sent, so the service runs Quick too.
            if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
            {
                if (DataBaseControler.SettingsModel.ScheduledScan.ScanType != OndemandScanType.Quick)
                {
                    DataBaseControler.SettingsModel.ScheduledScan.ScanType = OndemandScanType.Quick;
                    DataBaseControler.RequestSettings(DataBaseControler.SettingsModel);
                }
            }
            else
            {
                // Only premium users get this line. Without premium, the type combo keeps whatever
                // enabled state the frequency handler gave it.
                ScheduledScanTypeCombo.IsEnabled = DataBaseControler.SettingsModel.ScheduledScan.Frequency != ScheduledScanFrequency.Never;
            }

            // Activation is possible only once a frequency other than Never is chosen.
            ScheduledScanActivation.IsEnabled = DataBaseControler.SettingsModel.ScheduledScan.Frequency != ScheduledScanFrequency.Never;

            // The title shows the current state, while the activation button shows the opposite
            // action.
            ScheduledTitle.Text = LanguageResources.ScheduledScan + " (" + (DataBaseControler.SettingsModel.ScheduledScanEnabled ? LanguageResources.Active : LanguageResources.Deactivated) + ")";
            ScheduledScanActivation.Text = DataBaseControler.SettingsModel.ScheduledScanEnabled ? LanguageResources.Deactivate : LanguageResources.Activate;

            // Folder editing is enabled only while the stored type is Custom.
            ScheduledScanPathGroup.IsEnabled = DataBaseControler.SettingsModel.ScheduledScan.ScanType == OndemandScanType.Custom;

            // Hooked back only after all programmatic writes, so every later event comes from the
            // user.
            ScheduledScanFrequencyCombo.SelectionChanged += ScheduledScanFrequency_SelectionChanged;
            ScheduledScanStartDay.SelectionChanged += ScheduledScanStartDay_SelectionChanged;
            ScheduledScanStartTime.SelectionChanged += ScheduledScanStartDay_SelectionChanged;
        }

        private void ScheduledScanActivationButtonContainer_OnMouseUp()
        {
            // Flips activation and sets LastScanDate to DateTime.MinValue on every activation and
            // every deactivation.
            DataBaseControler.SettingsModel.ScheduledScanEnabled = !DataBaseControler.SettingsModel.ScheduledScanEnabled;
            DataBaseControler.SettingsModel.ScheduledScan.LastScanDate = DateTime.MinValue;
        }

        private void AddScheduledScan_Click()
        {
            var folder = FolderSelector.Get();
            // An empty result means no folder was chosen, so nothing changes.
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            // A folder already in the list is not added a second time.
            if (DataBaseControler.SettingsModel.ScheduledScan.Paths.Contains(folder))
            {
                return;
            }

            // Only the model changes here. The grid list is rebuilt only in ReatachScedulerScan.
            DataBaseControler.SettingsModel.ScheduledScan.Paths.Add(folder);
            // The pair of writes passes the property through a change of value and leaves it
            // false. So any edit to the folders leaves the schedule deactivated until the user
            // activates it again.
            DataBaseControler.SettingsModel.ScheduledScanEnabled = true;
            DataBaseControler.SettingsModel.ScheduledScanEnabled = false;
        }

        private void RemoveScheduledScan_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext must be the row's ListItem. If it is not, the cast
            // yields null and reading Path throws.
            var item = (sender as FrameworkElement).DataContext as ListItem;
            DataBaseControler.SettingsModel.ScheduledScan.Paths.Remove(item.Path);
            DataBaseControler.SettingsModel.ScheduledScanEnabled = true;
            DataBaseControler.SettingsModel.ScheduledScanEnabled = false;
        }

        private void ScheduledScanType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking the event handled stops the routed SelectionChanged event from reaching
            // parent controls. The event args are null when the handler is called directly.
            if (e != null) { e.Handled = true; }
            if (ScheduledScanTypeCombo.SelectedValue == null) return;
            if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
            {
                // Without premium, any type other than Quick opens the premium popup and the model
                // is not updated.
                if ((OndemandScanType)ScheduledScanTypeCombo.SelectedValue != OndemandScanType.Quick)
                {
                    var model = PopUpHelper.GetPremiumPopup();
                    // When the popup closes, the combo first goes back to the model's stored type,
                    // and then the model is forced to Quick.
                    model.CloseAction = () =>
                    {
                        ScheduledScanTypeCombo.SelectedValue = DataBaseControler.SettingsModel.ScheduledScan.ScanType;
                        DataBaseControler.SettingsModel.ScheduledScan.ScanType = OndemandScanType.Quick;
                    };

                    MainWindow.Instance().ShowPopUpPanel(new PopUpPanel(model));
                    return;
                }
            }
            else if (DataBaseControler.SettingsModel.ScheduledScan.ScanType != (OndemandScanType)ScheduledScanTypeCombo.SelectedValue)
            {
                DataBaseControler.SettingsModel.ScheduledScan.ScanType = (OndemandScanType)ScheduledScanTypeCombo.SelectedValue;
                DataBaseControler.SettingsModel.ScheduledScanEnabled = true;
                DataBaseControler.SettingsModel.ScheduledScanEnabled = false;
            }
        }

        private void ScheduledScanFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null) { e.Handled = true; }
            if (ScheduledScanFrequencyCombo.SelectedItem == null) return;
            // Each item is a pair of frequency and display text, and only the enum Key is stored.
            DataBaseControler.SettingsModel.ScheduledScan.Frequency = ((KeyValuePair<ScheduledScanFrequency, string>)ScheduledScanFrequencyCombo.SelectedItem).Key;

            switch (DataBaseControler.SettingsModel.ScheduledScan.Frequency)
            {
                case ScheduledScanFrequency.Never:
                    // Never disables all the choices after it, because no run will be scheduled.
                    ScheduledScanStartDay.IsEnabled = false;
                    ScheduledScanStartTime.IsEnabled = false;
                    ScheduledScanTypeCombo.IsEnabled = false;
                    break;
                case ScheduledScanFrequency.Once:
                case ScheduledScanFrequency.Daily:
                    // Once and Daily need only a time, so the day combo stays disabled and keeps
                    // its old items.
                    ScheduledScanStartDay.IsEnabled = false;
                    ScheduledScanStartTime.IsEnabled = true;
                    ScheduledScanTypeCombo.IsEnabled = true;
                    break;
                case ScheduledScanFrequency.Monthly:
                case ScheduledScanFrequency.BiMonthyl:
                    ScheduledScanStartTime.IsEnabled = true;
                    ScheduledScanTypeCombo.IsEnabled = true;
                    ScheduledScanStartDay.IsEnabled = true;
                    ScheduledScanDayLabel.Text = LanguageResources.DayOfMonth;
                    // The day list switches to days of the month, and the entry for StartDate's
                    // day of month is selected.
                    ScheduledScanStartDay.ItemsSource = DataBaseControler.SettingsModel.ScheduledScan.ScheduledScanStartMonthDay;
                    ScheduledScanStartDay.SelectedValue = DataBaseControler.SettingsModel.ScheduledScan.StartDate.Day;
                    break;
                case ScheduledScanFrequency.Weekly:
                    ScheduledScanStartTime.IsEnabled = true;
                    ScheduledScanTypeCombo.IsEnabled = true;
                    ScheduledScanStartDay.IsEnabled = true;
                    ScheduledScanDayLabel.Text = LanguageResources.DayOfWeek;
                    ScheduledScanStartDay.ItemsSource = DataBaseControler.SettingsModel.ScheduledScan.ScheduledScanStartWeekDay;
                    // DayOfWeek cast to int runs from 0 for Sunday to 6 for Saturday. The Weekly
                    // calculation below uses the same numbering.
                    ScheduledScanStartDay.SelectedValue = (int)DataBaseControler.SettingsModel.ScheduledScan.StartDate.DayOfWeek;
                    break;
            }

            // Recomputes StartDate for the new frequency and passes on the same sender and event
            // args.
            ScheduledScanStartDay_SelectionChanged(sender, e);

            // Only a user-raised change deactivates the schedule, not a refresh called with a null
            // sender.
            if (sender != null)
            {
                DataBaseControler.SettingsModel.ScheduledScanEnabled = true;
                DataBaseControler.SettingsModel.ScheduledScanEnabled = false;
            }
        }

        private void ScheduledScanStartDay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null) { e.Handled = true; }
            // No start date can be built without a time, so StartDate stays as it was.
            if (ScheduledScanStartTime.SelectedValue == null) return;
            int? day = null;
            // When called from a refresh, the day is read from SelectionBoxItem first and from
            // SelectedItem second. A user event reads SelectedItem directly.
            if (sender == null && ScheduledScanStartDay.SelectedIndex > -1)
            {
                
                if (ScheduledScanStartDay.SelectionBoxItem is KeyValuePair<int, string> kvp)
                {
                    day = kvp.Key;
                }
                else if (ScheduledScanStartDay.SelectedItem is KeyValuePair<int, string> kvp2)
                {
                    day = kvp2.Key;
                }
            }
            else if (ScheduledScanStartDay.SelectedItem != null)
            {
                day = ((KeyValuePair<int, string>)ScheduledScanStartDay.SelectedItem).Key;
            }

            // Only the hour and minute of the chosen time are used. Seconds are always set to 0.
            var time = (DateTime)ScheduledScanStartTime.SelectedValue;
            switch (DataBaseControler.SettingsModel.ScheduledScan.Frequency)
            {
                case ScheduledScanFrequency.Never:
                    // DateTime.MaxValue is used as the start date for Never.
                    DataBaseControler.SettingsModel.ScheduledScan.StartDate = DateTime.MaxValue;
                    break;

                // Once starts like Daily's first run; SetNextStartDate leaves it alone afterwards.
                case ScheduledScanFrequency.Once:
                case ScheduledScanFrequency.Daily:
                    // Example: at 14:30 with 09:00 chosen, today's 09:00 has already passed, so
                    // the start becomes tomorrow at 09:00.
                    var daily = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.Hour, time.Minute, 0);

                    if (daily < DateTime.Now)
                    {
                        daily = daily.AddDays(1);
                    }

                    DataBaseControler.SettingsModel.ScheduledScan.StartDate = daily;
                    break;

                case ScheduledScanFrequency.Monthly:
                    if (!day.HasValue) return;
                    // A day this month lacks (31 in April) falls on its last day.
                    var monthly = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Math.Min(day.Value, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)), time.Hour, time.Minute, 0);

                    if (monthly < DateTime.Now)
                    {
                        // AddMonths keeps the clamped day. For example, day 31 chosen in April
                        // gives April 30, and if that has passed, May 30.
                        monthly = monthly.AddMonths(1);
                    }

                    DataBaseControler.SettingsModel.ScheduledScan.StartDate = monthly;
                    break;

                case ScheduledScanFrequency.BiMonthyl:
                    if (!day.HasValue) return;
                    // Computed exactly like Monthly, so the first start is at most one month
                    // ahead.
                    var biMonthly = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Math.Min(day.Value, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month)), time.Hour, time.Minute, 0);

                    if (biMonthly < DateTime.Now)
                    {
                        biMonthly = biMonthly.AddMonths(1);
                    }

                    DataBaseControler.SettingsModel.ScheduledScan.StartDate = biMonthly;
                    break;

                case ScheduledScanFrequency.Weekly:
                    if (!day.HasValue) return;
                    var weekly = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, time.Hour, time.Minute, 0);
                    // Gives the days from today to the chosen weekday, from 0 to 6. For example,
                    // going from Wednesday (3) to Monday (1) gives (1 - 3 + 7) % 7 = 5.
                    var diffeenence = (day.Value - (int)weekly.DayOfWeek + 7) % 7;
                    weekly = weekly.AddDays(diffeenence);
                    // When the chosen weekday is today (difference 0) and the time has passed, the
                    // start moves one week ahead.
                    if (weekly < DateTime.Now)
                    {
                        weekly = weekly.AddDays(7);
                    }

                    DataBaseControler.SettingsModel.ScheduledScan.StartDate = weekly;
                    break;
            }

            // A null sender (a refresh) writes StartDate but leaves activation alone.
            if (sender != null)
            {
                DataBaseControler.SettingsModel.ScheduledScanEnabled = true;
                DataBaseControler.SettingsModel.ScheduledScanEnabled = false;
            }
        }

        /// <summary>
        /// Wraps each path string as a grid row. Path is the value that removal reads back from the
        /// row.
        /// </summary>
        private class ListItem
        {
            public bool Checked { get; set; }
            public string Path { get; set; }
        }
    }
}

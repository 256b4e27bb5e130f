/*
 * Shows the quarantined files held by QuarantineControler in a grid sorted newest first, and lets
 * the user whitelist, extract, restore or delete the checked ones. Refresh runs directly on
 * quarantine updates, and through a one-shot one-second timer after real-time infection events. It
 * binds the grid on first use, refreshes the view and switches between the empty and results
 * panels. QuarFiles is read under QuarantineControler.quarFilesLock. An action disables the screen
 * when its controller call returns true, and a later Refresh enables it again; PrepareButtons
 * keeps the buttons and the select-all box in step with the checked state.
 */
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Controllers;
using ElreRo.Extensions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElreRo.UserControls.Screens
{
    public partial class QuarantineScreen : UserControl, IUserControl
    {
        /// <summary>
        /// One-shot debounce: each infection event restarts it, so a burst of events produces one
        /// Refresh a second after the last event.
        /// </summary>
        System.Timers.Timer _timer;

        public QuarantineScreen()
        {
            InitializeComponent();
            WhiteListBtn.MouseUp += (s, e) => WhiteListBtn_Click();
            ExtractBtn.MouseUp += (s, e) => ExtractBtn_Click();
            RestoreBtn.MouseUp += (s, e) => RestoreBtn_Click();
            DeleteBtn.MouseUp += (s, e) => DeleteBtn_Click();
            _timer = new System.Timers.Timer();
            _timer.Interval = 1000;
            _timer.Elapsed += Refresh;
            _timer.AutoReset = false;
            // Quarantine updates call Refresh at once, without the debounce.
            QuarantineControler.QuarantineReceived += Refresh;
            PrepareButtons();

            IsVisibleChanged += QuarantineScreen_IsVisibleChanged;
            RealTimeControler.RealtimeInfectionReceived += RealTimeControler_RealtimeInfectionReceived;
        }

        private void RealTimeControler_RealtimeInfectionReceived(object sender, EventArgs e)
        {
            // Stopping and then starting begins the full one-second interval again.
            _timer.Stop();
            _timer.Start();
        }

        private void QuarantineScreen_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public void Refresh(object sender, EventArgs eventArgs)
        {
            // The timer's Elapsed event fires on a thread-pool thread, so the grid work is
            // marshalled to the UI thread.
            Dispatcher.InvokeAsync(() =>
            {
                lock (QuarantineControler.quarFilesLock)
                {
                    // The grid is bound once; later refreshes reuse the same default view, which
                    // keeps the descending QuarantineDate sort.
                    if (QuarantineGrid.ItemsSource == null)
                    {
                        QuarantineGrid.ItemsSource = QuarantineControler.QuarFiles;

                        CollectionViewSource.GetDefaultView(this.QuarantineGrid.ItemsSource).SortDescriptions.Add
                            (new System.ComponentModel.SortDescription("QuarantineDate", System.ComponentModel.ListSortDirection.Descending));
                    }

                    CollectionViewSource.GetDefaultView(QuarantineGrid.ItemsSource).Refresh();

                    PanelWithOutResults.Visibility = QuarantineControler.QuarFiles.Any() ? Visibility.Collapsed : Visibility.Visible;
                    PanelWithResults.Visibility = !QuarantineControler.QuarFiles.Any() ? Visibility.Collapsed : Visibility.Visible;
                    // Enables the screen again after an action handler disabled it while an
                    // operation was pending.
                    IsEnabled = true;
                }

                PrepareButtons();
            });
        }

        private void All_CheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            lock (QuarantineControler.quarFilesLock)
            {
                var selectAll = (CheckBox)sender;

                // A null IsChecked (indeterminate state) leaves items untouched, as does a missing
                // or empty list.
                if (!selectAll.IsChecked.HasValue || QuarantineControler.QuarFiles == null || !QuarantineControler.QuarFiles.Any())
                {
                    return;
                }

                QuarantineControler.QuarFiles.Where(i => i != null).ForEach(i =>
                {
                    i.Checked = selectAll.IsChecked.Value;
                });

                CollectionViewSource.GetDefaultView(this.QuarantineGrid.ItemsSource).Refresh();
            }
            // Runs after the lock is released.
            PrepareButtons();
        }

        private void DeleteBtn_Click()
        {
            // The screen stays disabled when the controller returns true, until the next Refresh.
            IsEnabled = !QuarantineControler.DeleteSelected();
        }

        private void RestoreBtn_Click()
        {
            IsEnabled = !QuarantineControler.RestoreSelected();
        }

        private void ExtractBtn_Click()
        {
            IsEnabled = !QuarantineControler.ExtractSelected();
        }

        private void WhiteListBtn_Click()
        {
            // Whitelisting is followed by RestoreSelected, so each call can disable the screen in
            // turn.
            addToWhiteList();
            RestoreBtn_Click();
        }

        private void addToWhiteList()
        {
            IsEnabled = !QuarantineControler.WhiteListSelected();
        }

        private void Item_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            PrepareButtons();
        }

        private void PrepareButtons()
        {
            var isAnyChecked = QuarantineControler.GetCheckedFiles().Any();

            WhiteListBtn.IsEnabled = isAnyChecked;
            ExtractBtn.IsEnabled = isAnyChecked;
            DeleteBtn.IsEnabled = isAnyChecked;
            RestoreBtn.IsEnabled = isAnyChecked;

            // Select-all shows checked only when the number of checked files equals the total
            // number of files.
            All_CheckBox.IsChecked = QuarantineControler.GetCheckedFiles().Count() == QuarantineControler.QuarFiles.Count();
        }
    }
}

/*
 * Shows the whitelist held by WhitelistControler in a virtualizing grid and lets the user add
 * entries or delete checked ones. Loading the control asks the controller to refresh. The
 * controller's WhiteListReceived event then rebuilds the grid source on the UI thread and switches
 * between the empty and populated panels. The delete button is enabled only while at least one
 * entry is checked.
 */
using ElreRo.Collections;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Controllers;
using ElreRo.Language;
using ElreRo.UserControls.Controls;
using ElreRo.UserControls.Panels;
using ElreRo.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElreRo.UserControls.Screens
{
    public partial class WhiteListScreen : UserControl
    {
        public WhiteListScreen()
        {
            InitializeComponent();
            DeleteBtn.MouseUp += (s, e) => RemoveBtn_Click();
            AddBtn.MouseUp += (s, e) => AddBtn_Click();

            this.Loaded += WhiteListScreen_Loaded;

            PrepareButtons();

            WhitelistControler.WhiteListReceived += WhiteListReceived;
        }

        #region Events

        void WhiteListScreen_Loaded(object sender, RoutedEventArgs e) => WhitelistControler.UpdateWhiteList();

        void RemoveBtn_Click() => WhitelistControler.RemoveSelected();

        void AddBtn_Click() => WhitelistControler.AddToWhiteList();

        internal void WhiteListReceived(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {

                // A new collection wraps the current list each time and replaces the previous
                // source instead of updating it.
                var collection = new AsyncVirtualizingCollection<WhiteListItemView>(
                    new HashSetItemsProvider<WhiteListItemView>(WhitelistControler.WhiteList));

                WhiteListGrid.ItemsSource = collection;
                WhiteListGrid.DataContext = collection;

                PanelWithOutResults.Visibility = WhitelistControler.WhiteList.Any() == true ? Visibility.Collapsed : Visibility.Visible;
                PanelWithResults.Visibility = !WhitelistControler.WhiteList.Any() == true ? Visibility.Collapsed : Visibility.Visible;
            });
        }
       
        /// <summary>
        /// Header checkbox: copies its state to every entry, refreshes the view so the row
        /// checkboxes redraw, then re-evaluates the delete button. IsChecked.Value throws if the
        /// box is in the indeterminate state.
        /// </summary>
        private void CheckBox_Checked(object sender, EventArgs e)
        {
            var checkBox = (CheckBox)sender;
            WhitelistControler.WhiteList.ForEach(i => i.Checked = checkBox.IsChecked.Value);
            CollectionViewSource.GetDefaultView(WhiteListGrid.ItemsSource)?.Refresh();
            PrepareButtons();
        }

        /// <summary>
        /// A single row toggle only needs the delete button re-evaluated.
        /// </summary>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            PrepareButtons();
        }

        void PrepareButtons()
        {
            DeleteBtn.IsEnabled = WhitelistControler.GetCheckedFiles().Any();
        }
        #endregion
    }
}

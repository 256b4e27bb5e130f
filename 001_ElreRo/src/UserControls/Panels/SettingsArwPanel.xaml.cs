/*
 * Keeps two settings grids, protected folders and trusted files, in step with the shared settings
 * model held by DataBaseControler. Each grid binds to a private ListItem list that is rebuilt
 * whenever settings arrive and is edited in place when the user adds or removes an entry. Every
 * edit goes to both places: the local list, which is then refreshed into its grid, and the
 * matching path list on the model, which is then reassigned as a fresh copy. Adding an entry
 * requires premium features, but removing one does not.
 */
using ElreRo.Controllers;
using ElreRo.Helpers;
using ElreRo.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
namespace ElreRo.UserControls.Panels;
/// <summary>
/// Interaction logic for SettingsArwPanel.xaml
/// </summary>
public partial class SettingsArwPanel : UserControl
{
    private class ListItem
    {
        public bool Checked { get; set; }

        public string Path { get; set; }
    }

    /// <summary>
    /// This list is bound as the protected grid's ItemsSource. A plain List raises no change
    /// notifications, so every change to it must be followed by RefreshProtectedPaths.
    /// </summary>
    private List<ListItem> _protectedPaths = new List<ListItem>();

    private List<ListItem> _trustedPaths = new List<ListItem>();

    public SettingsArwPanel()
    {
        InitializeComponent();
        AddProtectedPathBtn.MouseUp += (s, e) => AddProtectedPath_Click();
        AddTrustedPathBtn.MouseUp += (s, e) => AddTrustedPath_Click();
        // The panel subscribes before any settings have arrived, so both lists start empty and the
        // empty-state placeholders show until the first SettingsReceived.
        DataBaseControler.SettingsReceived += SettingsModelUpdated;
        ProtectedPathsGrid.ItemsSource = _protectedPaths;
        TrustedPathsGrid.ItemsSource = _trustedPaths;
        ProtectedPathsGridEmpty.Visibility = (_protectedPaths.Any() ? Visibility.Collapsed : Visibility.Visible);
        ProtectedFoldersScroll.Visibility = (_protectedPaths.Any() ? Visibility.Visible : Visibility.Collapsed);
        TrustedPathsGridEmpty.Visibility = (_trustedPaths.Any() ? Visibility.Collapsed : Visibility.Visible);
        ProgramsScroll.Visibility = (_trustedPaths.Any() ? Visibility.Visible : Visibility.Collapsed);
    }

    public void SettingsModelUpdated(object sender, EventArgs eventArgs)
    {
        // The rebuild runs on the control's dispatcher so the grids and their visibility can be
        // touched. It replaces every row, so local rows are rebuilt from the model's current
        // paths.
        Dispatcher.InvokeAsync(delegate
        {
            _protectedPaths.Clear();
            _protectedPaths.AddRange(from p in DataBaseControler.SettingsModel.ProtectedPaths
                select new ListItem
                {
                    Path = p
                });
            RefreshProtectedPaths();
            _trustedPaths.Clear();
            _trustedPaths.AddRange(from p in DataBaseControler.SettingsModel.TrustedPaths
                select new ListItem
                {
                    Path = p
                });
            RefreshTrustedPaths();
        });
    }

    private void RefreshProtectedPaths()
    {
        // Refresh re-reads the list into the grid's default view, which is needed because List<T>
        // does not announce adds or removes.
        CollectionViewSource.GetDefaultView(ProtectedPathsGrid.ItemsSource).Refresh();
        // An empty list shows the placeholder and collapses the scroll area; one or more rows
        // reverses both.
        ProtectedPathsGridEmpty.Visibility = (_protectedPaths.Any() ? Visibility.Collapsed : Visibility.Visible);
        ProtectedFoldersScroll.Visibility = (_protectedPaths.Any() ? Visibility.Visible : Visibility.Collapsed);
    }

    private void RefreshTrustedPaths()
    {
        CollectionViewSource.GetDefaultView(TrustedPathsGrid.ItemsSource).Refresh();
        TrustedPathsGridEmpty.Visibility = (_trustedPaths.Any() ? Visibility.Collapsed : Visibility.Visible);
        ProgramsScroll.Visibility = (_trustedPaths.Any() ? Visibility.Visible : Visibility.Collapsed);
    }

    private void AddProtectedPath_Click()
    {
        if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
        {
            MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(PopUpHelper.GetPremiumPopup4Feature()));
            return;
        }

        // A null or empty result, such as when no folder is picked, leaves both lists untouched.
        string path = FolderSelector.Get();
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // There is no duplicate check, so adding the same folder twice gives two rows and two
        // model entries.
        _protectedPaths.Add(new ListItem
        {
            Path = path
        });
        RefreshProtectedPaths();
        DataBaseControler.SettingsModel.ProtectedPaths.Add(path);
        // Any protected folder turns anti-ransomware on, and the remove handler turns it off again
        // once the list is empty.
        DataBaseControler.SettingsModel.AntiRansomwareEnabled = true;
        // A new list instance is assigned back to the model rather than relying only on the
        // in-place Add, so the model receives a property assignment.
        DataBaseControler.SettingsModel.ProtectedPaths = DataBaseControler.SettingsModel.ProtectedPaths.ToList();
    }

    private void ProtectedPathRemove_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (sender == null || _protectedPaths == null)
        {
            return;
        }

        // Only elements whose Tag holds a ListItem are handled; any other sender is ignored.
        if (sender is FrameworkElement frameworkElement && frameworkElement.Tag is ListItem item)
        {
            _protectedPaths.Remove(item);
            RefreshProtectedPaths();
            DataBaseControler.SettingsModel.ProtectedPaths.Remove(item.Path);
            DataBaseControler.SettingsModel.ProtectedPaths = DataBaseControler.SettingsModel.ProtectedPaths.ToList();
            // AntiRansomwareEnabled is cleared only after the last protected path is gone.
            if (!DataBaseControler.SettingsModel.ProtectedPaths.Any())
            {
                DataBaseControler.SettingsModel.AntiRansomwareEnabled = false;
            }
        }
    }

    private void AddTrustedPath_Click()
    {
        if (!DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
        {
            MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(PopUpHelper.GetPremiumPopup4Feature()));
            return;
        }

        // Trusted entries are files rather than folders, so they are picked through GetFile.
        string path = FolderSelector.GetFile();
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        _trustedPaths.Add(new ListItem
        {
            Path = path
        });
        RefreshTrustedPaths();
        DataBaseControler.SettingsModel.TrustedPaths.Add(path);
        DataBaseControler.SettingsModel.TrustedPaths = DataBaseControler.SettingsModel.TrustedPaths.ToList();
    }

    private void TrustedPathRemove_MouseUp(object sender, MouseButtonEventArgs e)
    {
        ListItem listItem = (sender as FrameworkElement).Tag as ListItem;
        _trustedPaths.Remove(listItem);
        RefreshTrustedPaths();
        // Removing a trusted entry leaves AntiRansomwareEnabled untouched, because only protected
        // folders affect it.
        DataBaseControler.SettingsModel.TrustedPaths.Remove(listItem.Path);
        DataBaseControler.SettingsModel.TrustedPaths = DataBaseControler.SettingsModel.TrustedPaths.ToList();
    }
}

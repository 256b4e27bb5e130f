/*
 * Runs a WPF screen where the user picks folders, starts a big-file scan through the static
 * BigFilesControler, then browses and deletes the files it found, grouped by size. The constructor
 * wires the clicks and the controller events, and each controller event hands its UI work to the
 * Dispatcher before it touches any control. DisplayProperScreen reads the shared model and the
 * station status, then shows exactly one of four panels: results, scanning, folders chosen or no
 * folders. Each size tab stores its selection state in its Tag (1 for selected, 0 for not);
 * getGridData reads it to filter the grid and SetTabStyles reads it to style the tabs. Every
 * removal goes through a confirmation popup, and files that are still marked selected after the
 * controller answers are reported as failures.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Common.Extensions;
using ElreRo.Controllers;
using ElreRo.Extensions;
using ElreRo.Helpers;
using ElreRo.UserControls.Panels;
using ElreRo.Windows;
using LanguageResources = ElreRo.Language.Resources;

namespace ElreRo.UserControls.Screens
{
    /// <summary>
    /// Interaction logic for BigFileScreen.xaml
    /// </summary>
    public partial class BigFileScreen : UserControl, IUserControl
    {
        /// <summary>
        /// Holds the notification opened by ShowNotificationWin, so it can be hidden when a newer
        /// one replaces it or when this screen becomes visible in the main window.
        /// </summary>
        private NotificationWindow _notificationWin;

        public BigFileScreen()
        {
            InitializeComponent();
            TabAll.MouseUp += (s, e) => TabAllClicked();
            TabMore5.MouseUp += (s, e) => TabMore5Clicked();
            Tab1To5.MouseUp += (s, e) => Tab1To5Clicked();
            TabUpTo1.MouseUp += (s, e) => TabUpTo1Clicked();
            RemoveAll.MouseUp += (s, e) => RemoveAllClicked();
            RemoveSelected.MouseUp += (s, e) => RemoveSelectedClicked();
            StartOver.MouseUp += (s, e) => StartOverClicked();
            FindBigFileBtn.MouseUp += (s, e) => FindBigFileBtn_Click(s, e);
            StartScanBtn.MouseUp += (s, e) => StartScan();
            ScanStopButton.MouseUp += (s, e) => CancelBtn_Click();
            UpgradeToPremium.MouseUp += (s, e) => MainWindow.Instance()?.ShowUpgrateTopremiumScreen(MainWindow.Instance().BigFilesTab);
            // Shown for Free only, as on the scan screen.
            DataBaseControler.SettingsReceived += (s, e) => Dispatcher.InvokeAsync(() => UpgradeToPremium.Visibility = DataBaseControler.SettingsModel.AppStatus == AppStatus.Free ? Visibility.Visible : Visibility.Collapsed);
            // The screen binds to the controller's shared model, so the Files and Folders
            // collections changed here are the ones the XAML displays; each change is followed by
            // an explicit view Refresh.
            DataContext = BigFilesControler.BigFilesModel;
            BigFilesControler.RemoveResponseReceived += RemoveResponseReceived;
            BigFilesControler.InfoReceived += InfoReceived;
            BigFilesControler.EnvelopeReceived += EnvelopeReceived;
            // The panel is chosen again on load, so it matches any scan state already held in the
            // shared model.
            Loaded += (s, e) => DisplayProperScreen();
            // Activation of the main window and visibility changes of this control run the same
            // check, so a pending notification closes once the user can see this screen.
            MainWindow.Instance().Activated += (s,e) => VisibilytyChanged();
            IsVisibleChanged += (s,e) => VisibilytyChanged();
        }

        private void VisibilytyChanged()
        {
            // The notification is hidden only when this control is visible inside the main window;
            // otherwise it stays up.
            if (this.IsUserVisibleInContainer(MainWindow.Instance()))
            {
                _notificationWin?.HideWin();
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so all work goes through the Dispatcher. A file that
        /// still has Selected set after the controller's response counts as a failed removal. For
        /// example, if three files were selected and one remains selected, the title uses
        /// FailedToRemoveOneFile and the description lists that file's full path.
        /// </summary>
        internal void RemoveResponseReceived(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                IsEnabled = true;
                SetTabTitles(BigFilesControler.BigFilesModel.Files);
                CollectionViewSource.GetDefaultView(FilesGrid.ItemsSource).Refresh();
                var failed = BigFilesControler.BigFilesModel.Files.Where(f => f.Selected).ToList();
                if (failed.Any())
                {
                    var content = new PopUpModel
                    {
                        Status = NotificationStatus.Error,
                        Title = failed.Count == 1 ? LanguageResources.FailedToRemoveOneFile : string.Format(LanguageResources.FailedToRemoveManyFiles, failed.Count),
                        Description = string.Join(Environment.NewLine, failed.Select(f => f.FullPath)),
                        Button1Title = "",
                        Button2Title = LanguageResources.Done,
                        Button2Action = () => { }
                    };
                    MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(content));
                }
            });
        }

        internal void InfoReceived(object sender, EventArgs e)
        {
            // The event is ignored unless the station is in Maintain status.
            if (BigFilesControler.StationStatus != StationStatus.Maintain) return;
            // Runs on a pool thread, so the one-second wait blocks that thread and not the UI. The
            // HaveResults check below also runs there, after the UI update has been queued.
            Task.Run(() =>
            {
                Task.Delay(1000).Wait();
                ShowNotificationWin();
                Dispatcher.InvokeAsync(() =>
                {
                    // Tab titles come from the controller's BigFiles set, and the view then
                    // switches back to the All tab.
                    SetTabTitles(BigFilesControler.BigFiles);
                    TabAllClicked();
                    SetProperGrid();
                });
                if (!BigFilesControler.BigFilesModel.HaveResults)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        var content = new PopUpModel
                        {
                            Status = NotificationStatus.Info,
                            Title = LanguageResources.NoBigFilesFoundGoodForYou,
                            Description = LanguageResources.NoBigFilesOnYourComputerDescription,
                            Button1Title = "",
                            Button2Title = LanguageResources.Done,
                            Button2Action = () =>
                            {
                                // Pressing Done on the no-results popup resets the screen to the
                                // empty no-folders state.
                                StartOverClicked();
                            }
                        };
                        MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(content));
                    });
                }
            });
        }
        /// <summary>
        /// Waits one second only in Maintain status, then picks the panel again on the UI thread.
        /// </summary>
        internal void EnvelopeReceived(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                if (BigFilesControler.StationStatus == StationStatus.Maintain)
                {
                    Task.Delay(1000).Wait();
                }
                Dispatcher.InvokeAsync(() =>
                {
                    DisplayProperScreen();
                });
            });
        }

        private void ShowNotificationWin()
        {
            Dispatcher.InvokeAsync(() =>
            {
                var mainWin = MainWindow.Instance();
                // No notification is shown when the main window is missing or does not accept one
                // for this screen.
                if (mainWin == null || !mainWin.IsReadyForNotificationWin(this)) return;
                var notification = new NotificationMsg
                {
                    NotificationStatus = NotificationStatus.Info,
                    Text = LanguageResources.BigFilesScan,
                    Description = LanguageResources.BigFilesScanFinished,
                    Btn2Action = () =>
                    {
                        MainWindow.Instance()?.BringToFront();
                        // Uses the mainWin captured when the notification was built to select the
                        // big-files tab after bringing the window forward.
                        mainWin.BigFilesTab.IsSelected = true;
                    },
                    Btn2Title = LanguageResources.ViewResults
                };
                // The previous notification is hidden before a new one is taken from the pool, so
                // this screen keeps a reference to only one at a time.
                _notificationWin?.HideWin();
                _notificationWin = NotificationWindowPool.Instance.Open(notification);
                _notificationWin.Show();
            });
        }

        private void RemoveFolder_Click(object sender, EventArgs e)
        {
            // The clicked element's Tag carries the Folder item bound to that row.
            var folder = (sender as FrameworkElement).Tag as Folder;
            BigFilesControler.BigFilesModel.Folders.Remove(folder);
            // Choosing the panel again lets an emptied folder list fall back to the no-folders
            // panel.
            DisplayProperScreen();
        }

        private void AddFolder_ClickNoParams()
        {
            // Adapter for callers that have no sender or event arguments.
            AddFolder_Click(null, null);
        }

        private void AddFolder_Click(object sender, EventArgs e)
        {
            var path = FolderSelector.Get();
            // A null or empty path means no folder was chosen, and nothing is added. Duplicate
            // paths are not checked, so the same folder can be added twice.
            if (string.IsNullOrEmpty(path)) return;

            BigFilesControler.BigFilesModel.Folders.Add(new Folder()
            {
                Path = path
            });
            DisplayProperScreen();
        }

        private void ClearFolders_Click(object sender, RoutedEventArgs e)
        {
            BigFilesControler.BigFilesModel.Folders.Clear();
            DisplayProperScreen();
        }

        private void DisplayProperScreen()
        {
            // Priority is results, then scanning (Started or Paused), then folders listed, then no
            // folders. For example, if HaveResults is true while the status is Started, the
            // results panel still wins.
            var status = BigFilesControler.StationStatus;
            CollectionViewSource.GetDefaultView(FoldersList.ItemsSource).Refresh();
            //show results screen
            if (BigFilesControler.BigFilesModel.HaveResults)
            {
                // Recomputes the selection summary before the results panel is shown.
                listItemCheckBoxClick(null, null);
                resultsScreen.Visibility = Visibility.Visible;
                // Progress is reset to 0 when results are shown and in the empty state, but not
                // for the scanning or folders panels.
                BigFilesControler.BigFilesModel.Progress = 0;
                ScaningScreen.Visibility = Visibility.Collapsed;
                NoFoldersScreens.Visibility = Visibility.Collapsed;
                WithFoldersScreens.Visibility = Visibility.Collapsed;
                return;
            }
            //show scanning screen
            if (status == StationStatus.Started || status == StationStatus.Paused)
            {
                ScaningScreen.Visibility = Visibility.Visible;
                NoFoldersScreens.Visibility = Visibility.Collapsed;
                WithFoldersScreens.Visibility = Visibility.Collapsed;
                resultsScreen.Visibility = Visibility.Collapsed;
                return;
            }
         
            //show folders screen
            if (BigFilesControler.BigFilesModel.Folders.Any())
            {
                ScaningScreen.Visibility = Visibility.Collapsed;
                WithFoldersScreens.Visibility = Visibility.Visible;
                NoFoldersScreens.Visibility = Visibility.Collapsed;
                resultsScreen.Visibility = Visibility.Collapsed;
                return;
            }
         
            ScaningScreen.Visibility = Visibility.Collapsed;
            WithFoldersScreens.Visibility = Visibility.Collapsed;
            NoFoldersScreens.Visibility = Visibility.Visible;
            BigFilesControler.BigFilesModel.Progress = 0;
            resultsScreen.Visibility = Visibility.Collapsed;
        }

        private void StartScan()
        {
            BigFilesControler.StartScan();
            // The panel shown depends on the status the controller reports right after StartScan
            // returns.
            DisplayProperScreen();
        }

        private void FindBigFileBtn_Click(object sender, RoutedEventArgs e)
        {
            BigFilesControler.LetUserAddFolderToInspect();
            CollectionViewSource.GetDefaultView(FoldersList.ItemsSource).Refresh();
            // Only the two folder panels are switched here; the scanning and results panels are
            // left as they are, unlike in DisplayProperScreen.
            WithFoldersScreens.Visibility = BigFilesControler.BigFilesModel.Folders.Any() ? Visibility.Visible : Visibility.Collapsed;
            NoFoldersScreens.Visibility = BigFilesControler.BigFilesModel.Folders.Any() ? Visibility.Collapsed : Visibility.Visible;
        }

        private void CancelBtn_Click()
        {
            // Only asks the controller to stop; screen changes come later through the controller
            // events.
            BigFilesControler.StopScan();
        }

        private void Grid_Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The row's Tag is its CcFile, whose full path is opened.
            var file = (sender as FrameworkElement).Tag as CcFile;
            PathOpener.Instance.Open(file.FullPath);
        }

        private void selectAll(object sender, EventArgs e)
        {
            // Marks every file in the model, not just those in the current tab's filter, then
            // refreshes the grid and the summary.
            BigFilesControler.BigFilesModel.Files.ForEach(f => f.Selected = true);
            CollectionViewSource.GetDefaultView(FilesGrid.ItemsSource).Refresh();
            listItemCheckBoxClick(null, null);
        }

        private void unSelectAll(object sender, EventArgs e)
        {
            BigFilesControler.BigFilesModel.Files.ForEach(f => f.Selected = false);
            CollectionViewSource.GetDefaultView(FilesGrid.ItemsSource).Refresh();
            listItemCheckBoxClick(null, null);
        }

        private void listItemCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Counts and sums only the selected files. With an empty Files set the text stays
            // empty. For example, 2 of 5 files selected at 3 GB total formats as 2, 5 and the
            // converted total.
            var selectedCount = BigFilesControler.BigFilesModel.Files.Where(b=> b.Selected).Count();
            var size = BigFilesControler.BigFilesModel.Files.Where(b => b.Selected).Sum(b => b.FileSize);
            SellectionInfo.Text = string.Empty;
            if (BigFilesControler.BigFilesModel.Files.Count > 0)
            {
                SellectionInfo.Text = string.Format(LanguageResources.FilesSelectedWithSize, selectedCount, BigFilesControler.BigFilesModel.Files.Count, size.ConvertBytes());
            }
        }

        private void StartOverClicked()
        {
            // Clears the results flag, folders and files, then selects the All tab (an empty grid)
            // and picks the panel, which falls to no folders.
            BigFilesControler.BigFilesModel.HaveResults = false;
            BigFilesControler.BigFilesModel.Folders.Clear();
            BigFilesControler.BigFilesModel.Files.Clear();
            TabAllClicked();
            DisplayProperScreen();
        }

        private void RemoveAllClicked()
        {
            // Nothing to remove means no confirmation popup.
            if (!BigFilesControler.BigFilesModel.Files.Any()) return;
            ConfirmRemove(() =>
            {
                // ToHashSet hands RemoveFiles a new set, apart from Files. Files is checked right
                // after RemoveFiles returns, and the screen starts over when it is empty.
                RemoveFiles(BigFilesControler.BigFilesModel.Files.ToHashSet());
                if (!BigFilesControler.BigFilesModel.Files.Any())
                {
                    StartOverClicked();
                }
            });
        }

        private void RemoveSelectedClicked()
        {
            // Returns without a popup when no file is selected.
            if (BigFilesControler.BigFilesModel.Files.Count(f => f.Selected) == 0) return;
            ConfirmRemove(() =>
            {
                RemoveFiles(BigFilesControler.BigFilesModel.Files.Where(f => f.Selected).ToHashSet());
            });
        }


        private void RemoveFiles(HashSet<CcFile> files)
        {
            // Tab titles and the grid view update right after the call, and RemoveResponseReceived
            // updates them again when the controller responds.
            BigFilesControler.RemoveFiles(files);
            SetTabTitles(BigFilesControler.BigFilesModel.Files);
            CollectionViewSource.GetDefaultView(FilesGrid.ItemsSource).Refresh();
        }

        private void ConfirmRemove(Action cofirmedAction)
        {
            var content = new PopUpModel
            {
                Status = NotificationStatus.Error,
                Title = LanguageResources.AreYouSure,
                Description = LanguageResources.FilesWillBeRemovedPermanently,
                Button1Title = LanguageResources.No,
                Button2Title = LanguageResources.Yes,
                Height = 250,
                Button2Action = () =>
                {
                    // The removal runs only on Yes (Button2); No has no action set here.
                    cofirmedAction.Invoke();
                }
            };
            MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(content));
        }

        private void TabAllClicked()
        {
            // Every tab handler clears all Tags, marks its own tab with 1, then rebuilds the grid
            // and restyles the tabs. The Tags must be set first because both later steps read
            // them.
            UnselectAllTabs();
            TabAll.Tag = 1;
            SetProperGrid();
            SetTabStyles();
        }

        private void TabMore5Clicked()
        {
            UnselectAllTabs();
            TabMore5.Tag = 1;
            SetProperGrid();
            SetTabStyles();
        }

        private void Tab1To5Clicked()
        {
            UnselectAllTabs();
            Tab1To5.Tag = 1;
            SetProperGrid();
            SetTabStyles();
        }

        private void TabUpTo1Clicked()
        {
            UnselectAllTabs();
            TabUpTo1.Tag = 1;
            SetProperGrid();
            SetTabStyles();
        }

        private void UnselectAllTabs()
        {
            TabAll.Tag = 0;
            TabMore5.Tag = 0;
            Tab1To5.Tag = 0;
            TabUpTo1.Tag = 0;
        }

        private void SetTabStyles()
        {
            var selectedTabStyle = CcButtonStyle.DarkGrayBold;
            var unselectedTabStyle = CcButtonStyle.Gray;
            // Each Tag must hold a boxed int, or the cast throws.
            TabAll.ButtonStyle = ((int)TabAll.Tag) == 1 ? selectedTabStyle : unselectedTabStyle;
            TabMore5.ButtonStyle = ((int)TabMore5.Tag) == 1 ? selectedTabStyle : unselectedTabStyle;
            Tab1To5.ButtonStyle = ((int)Tab1To5.Tag) == 1 ? selectedTabStyle : unselectedTabStyle;
            TabUpTo1.ButtonStyle = ((int)TabUpTo1.Tag) == 1 ? selectedTabStyle : unselectedTabStyle;
        }

        private void SetTabTitles(HashSet<CcFile> files)
        {
            // The size bands use decimal units: above 5,000,000,000 bytes, 1,000,000,001 to
            // 5,000,000,000, and up to 1,000,000,000. A 3,000,000,000-byte file counts toward the
            // All and 1-5 GB titles only. These bounds match getGridData, so each title sums what
            // its tab shows.
            TabAll.Text = LanguageResources.AllFiles + " (" + files.Sum(f => f.FileSize).ConvertBytes() + ")";
            TabMore5.Text = LanguageResources.MoreThen5GB + " (" + files.Where(f => f.FileSize > 5000000000).Sum(f => f.FileSize).ConvertBytes() + ")";
            Tab1To5.Text = LanguageResources._1To5GB + " (" + files.Where(f => f.FileSize <= 5000000000 && f.FileSize > 1000000000).Sum(f => f.FileSize).ConvertBytes() + ")";
            TabUpTo1.Text = LanguageResources.UpTo1GB + " (" + files.Where(f => f.FileSize <= 1000000000).Sum(f => f.FileSize).ConvertBytes() + ")";
        }

        private void SetProperGrid()
        {
            var data = getGridData();
            // Assigning a new ItemsSource replaces the grid's contents with the set for the
            // current tab.
            FilesGrid.ItemsSource = data;
            CollectionViewSource.GetDefaultView(FilesGrid.ItemsSource).Refresh();
        }

        private HashSet<CcFile> getGridData()
        {
            // For the All tab the model's own Files set is returned as is. The filtered tabs get a
            // new set built at call time, which does not follow later changes to Files until
            // SetProperGrid runs again.
            var result = BigFilesControler.BigFilesModel.Files;
            // Tabs are checked in the order More than 5, 1 to 5, Up to 1, so the first Tag equal
            // to 1 decides the filter.
            if ((int)TabMore5.Tag == 1)
            {
                result = result.Where(f => f.FileSize > 5000000000).ToHashSet();
            }
            else if ((int)Tab1To5.Tag == 1)
            {
                result = result.Where(f => f.FileSize <= 5000000000 && f.FileSize > 1000000000).ToHashSet();
            }
            else if ((int)TabUpTo1.Tag == 1)
            {
                result = result.Where(f => f.FileSize <= 1000000000).ToHashSet();
            }
            return result;
        }
    }
}

/*
 * Drives the duplicate-file screen, choosing between four panels (no folders, folders chosen,
 * scanning, results) from the shared DuplicatesControler model and its station status. The user
 * adds or removes folders, starts or stops a scan, and then browses the results filtered by type
 * tabs. Controller events are handled by moving the work onto the UI thread with
 * Dispatcher.InvokeAsync. The selected tab is stored as Tag 1 (others 0) and getGridData reads
 * these tags to filter Model.Files. SetProperGrid rebinds FilesGrid and calls
 * FilesGrid_SelectionChanged, which fills _duplicatedFiles with the chosen group's duplicates,
 * while listItemCheckBoxClick rebuilds the selection texts from each duplicate's Checked flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Controllers;
using ElreRo.Extensions;
using ElreRo.Helpers;
using ElreRo.UserControls.Controls;
using ElreRo.UserControls.Panels;
using ElreRo.Windows;
using ElreRo.Language;
using ElreRo.Common;
using ElreRo.Common.Extensions;

namespace ElreRo.UserControls.Screens
{
    public partial class DuplicatesScreen : UserControl, IUserControl
    {
        /// <summary>
        /// Bound once as DuplicatesGrid's ItemsSource and then cleared and refilled in place on
        /// every selection change, so the grid needs an explicit view Refresh after each refill.
        /// </summary>
        HashSet<CcFile> _duplicatedFiles = new HashSet<CcFile>();
        /// <summary>
        /// The most recent notification window opened by this screen. It is hidden when the screen
        /// becomes visible and before a new one opens.
        /// </summary>
        NotificationWindow _notificationWin;

        public DuplicatesScreen()
        {
            InitializeComponent();
            TabAll.MouseUp += (s, e) => TabAllClicked();
            TabImages.MouseUp += (s, e) => TabImagesClicked();
            TabMovies.MouseUp += (s, e) => TabMoviesClicked();
            TabAudio.MouseUp += (s, e) => TabAudioClicked();
            TabOther.MouseUp += (s, e) => TabOtherClicked();
            AutoSelect.MouseUp += (s, e) => AutoSelectClicked();
            DeselectAll.MouseUp += (s, e) => DeselectAllClicked();
            RemoveSelected.MouseUp += (s, e) => RemoveSelectedClicked();
            StartOver.MouseUp += (s, e) => StartOverClicked();
            AddFolderBtn.MouseUp += (s, e) => AddFolder_ClickNoParams();
            StartScanBtn.MouseUp += (s, e) => StartScan();
            ScanStopButton.MouseUp += (s, e) => CancelBtn_Click();
            UpgradeToPremium.MouseUp += (s, e) => MainWindow.Instance()?.ShowUpgrateTopremiumScreen(MainWindow.Instance().DuplicatesTab);
            // Shown for Free only, as on the scan screen.
            DataBaseControler.SettingsReceived += (s, e) => Dispatcher.InvokeAsync(() => UpgradeToPremium.Visibility = DataBaseControler.SettingsModel.AppStatus == AppStatus.Free ? Visibility.Visible : Visibility.Collapsed);

            // Bindings in the XAML resolve against the controller's shared model, so changes made
            // by other code show up here.
            DataContext = DuplicatesControler.Model;
            DuplicatesGrid.ItemsSource = _duplicatedFiles;

            FilesGrid.MouseDoubleClick += FilesGrid_MouseDoubleClick;

            // Sets every tab's Tag to 0 or 1 before any later handler casts the tags to int in
            // getGridData or SetTabStyles.
            TabAllClicked();

            DuplicatesControler.InfoReceived += InfoReceived;
            DuplicatesControler.RemoveResponseReceived += RemoveResponseReceived;
            DuplicatesControler.EnvelopeReceived += EnvelopeReceived;

            // Both window activation and visibility changes run the same check, so a notification
            // is dismissed whenever the user comes back to this screen.
            MainWindow.Instance().Activated += (s, e) => VisibilytyChanged();
            IsVisibleChanged += (s, e) => VisibilytyChanged();
            Loaded += (s, e) => DisplayProperScreen();
        }

        void VisibilytyChanged()
        {
            // Only hides the notification when this control is actually visible inside the main
            // window, not merely when the window is activated.
            if (this.IsUserVisibleInContainer(MainWindow.Instance()))
            {
                _notificationWin?.HideWin();
            }
        }

        /// <summary>
        /// Picks one panel by precedence: results first, then scanning (Started or
        /// EnvelopeReceived), then folders or no folders. For example, with HaveResults true and
        /// status Started, the results panel wins.
        /// </summary>
        void DisplayProperScreen()
        {
            StationStatus status = DuplicatesControler.StationStatus;

            // Forces the folder list to re-read the collection so that additions and removals made
            // just before this call appear.
            CollectionViewSource.GetDefaultView(FoldersList.ItemsSource).Refresh();

            if (DuplicatesControler.Model.HaveResults)
            {
                // Recomputes the selection summary and the remove-button text for the results
                // being shown.
                listItemCheckBoxClick(null, null);

                resultsScreen.Visibility = Visibility.Visible;
                DuplicatesControler.Model.Progress = 0f;
                ScaningScreen.Visibility = Visibility.Hidden;
                NoFoldersScreens.Visibility = Visibility.Hidden;
                WithFoldersScreens.Visibility = Visibility.Hidden;
            }
            else if (status == StationStatus.Started || status == StationStatus.EnvelopeReceived)
            {
                ScaningScreen.Visibility = Visibility.Visible;
                NoFoldersScreens.Visibility = Visibility.Hidden;
                WithFoldersScreens.Visibility = Visibility.Hidden;
                resultsScreen.Visibility = Visibility.Hidden;
            }
            else
            {
                if (DuplicatesControler.Model.Folders.Any())
                {
                    ScaningScreen.Visibility = Visibility.Hidden;
                    WithFoldersScreens.Visibility = Visibility.Visible;
                    NoFoldersScreens.Visibility = Visibility.Hidden;
                    resultsScreen.Visibility = Visibility.Hidden;
                }
                else
                {
                    ScaningScreen.Visibility = Visibility.Hidden;
                    WithFoldersScreens.Visibility = Visibility.Hidden;
                    NoFoldersScreens.Visibility = Visibility.Visible;
                    DuplicatesControler.Model.Progress = 0f;
                    resultsScreen.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The clicked element's Tag carries the Folder to remove.
        /// </summary>
        void RemoveFolder_Click(object sender, EventArgs e)
        {
            Folder folder = (sender as FrameworkElement).Tag as Folder;

            DuplicatesControler.Model.Folders.Remove(folder);
            DisplayProperScreen();
        }

        void AddFolder_ClickNoParams()
        {
            AddFolder_Click(null, null);
        }

        void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            string path = FolderSelector.Get();

            // A null or empty path adds nothing and leaves the screen as it is.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            DuplicatesControler.Model.Folders.Add(new Folder { Path = path });
            DisplayProperScreen();
        }

        void ClearFolders_Click(object sender, RoutedEventArgs e)
        {
            DuplicatesControler.Model.Folders.Clear();
            DisplayProperScreen();
        }

        void CancelBtn_Click()
        {
            // The panel is chosen before StopScan runs, so it reflects the status at the moment of
            // the click. The path label then shows the stopping text.
            DisplayProperScreen();
            DuplicatesControler.StopScan();
            currentPath.Text = ElreRo.Language.Resources.Stopping;
        }

        void StartScan()
        {
            DuplicatesControler.StartScan();
            DisplayProperScreen();
        }

        internal void InfoReceived(object sender, EventArgs e)
        {
            // Progress info is used only once the controller is in EnvelopeReceived, and is
            // ignored in every other status.
            if (DuplicatesControler.StationStatus != StationStatus.EnvelopeReceived)
            {
                return;
            }

            Dispatcher.InvokeAsync(() =>
            {
                SetTabTitles(DuplicatesControler.Model.Files);
                SetProperGrid();

                if (FilesGrid.SelectedValue == null)
                {
                    // Ensures a group is selected after the grid is rebuilt, so the duplicates
                    // panel is not left empty.
                    FilesGrid.SelectedIndex = 0;
                }
            });
        }

        internal void RemoveResponseReceived(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Captures the current row before SetProperGrid resets the selection to 0, so it
                // can be restored afterwards.
                int index = FilesGrid.SelectedIndex;

                // Duplicates still marked Checked when the removal response arrives are collected
                // here and reported as failed removals in the popup below.
                List<CcFile> failedFiles = DuplicatesControler
                    .Model.Files
                    .SelectMany(f => f.Duplicates.Where(d => d.Checked))
                    .ToList();

                // Re-enables the screen for input.
                IsEnabled = true;
                SetProperGrid();
                SetTabTitles(DuplicatesControler.Model.Files);
                listItemCheckBoxClick(null, null);
                CollectionViewSource.GetDefaultView(DuplicatesGrid.ItemsSource).Refresh();

                FilesGrid.SelectedIndex = index;
                // Clamps the restored row. For example, index 5 with 3 rows selects row 2, and
                // with 0 rows selects -1.
                if (FilesGrid.Items.Count <= index)
                {
                    FilesGrid.SelectedIndex = FilesGrid.Items.Count - 1;
                }
                // Called directly so the duplicates panel and preview follow the restored row.
                FilesGrid_SelectionChanged(null, null);

                if (failedFiles.Any())
                {
                    PopUpModel popUpModel = new PopUpModel
                    {
                        Status = NotificationStatus.Warning,
                        Title = failedFiles.Count == 1
                            ? ElreRo.Language.Resources.FailedToRemoveOneFile
                            : string.Format(ElreRo.Language.Resources.FailedToRemoveManyFiles, failedFiles.Count),
                        Description = string.Join(Environment.NewLine, failedFiles.Select(f => f.FullPath)),
                        Button1Title = "",
                        Button2Title = ElreRo.Language.Resources.Done,
                        Button2Action = () => { }
                    };

                    MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(popUpModel));
                }
            });
        }

        internal void EnvelopeReceived(object sender, EventArgs e)
        {
            // Only a scan that was waiting for its envelope gets the finish handling. Any other
            // status just redraws the screen.
            if (DuplicatesControler.StationStatus == StationStatus.WaitingForEnvelope)
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    // When the big-files scan is also waiting for its envelope, this waits one
                    // second once on a pool thread before notifying, keeping the UI thread free.
                    if (BigFilesControler.StationStatus == StationStatus.WaitingForEnvelope)
                    {
                        System.Threading.Tasks.Task.Delay(1000).Wait();
                    }

                    Dispatcher.InvokeAsync(() =>
                    {
                        ShowNotificationWin();
                        SoundsManager.Instance.PlaySuccess();

                        // An empty result shows an info popup whose Done button runs
                        // StartOverClicked, returning to the empty folder screen.
                        if (!DuplicatesControler.Model.HaveResults)
                        {
                            PopUpModel popUpModel = new PopUpModel
                            {
                                Status = NotificationStatus.Info,
                                Title = ElreRo.Language.Resources.NoDuplicateFilesFoundGoodForYou,
                                Description = ElreRo.Language.Resources.DuplicatesnotFoundDescription,
                                Button1Title = "",
                                Button2Title = ElreRo.Language.Resources.Done,
                                Button2Action = () => { StartOverClicked(); }
                            };

                            MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(popUpModel));

                            return;
                        }

                        // A non-empty result opens on the All tab before the panels are switched
                        // to results.
                        TabAllClicked();
                        DisplayProperScreen();
                    });
                });
            }
            else
            {
                Dispatcher.InvokeAsync(() =>
                {
                    DisplayProperScreen();
                });
            }
        }

        void selectAllChanged(object sender, EventArgs e)
        {
            // Applies the model's SelectAll value only to the duplicates of the currently selected
            // group.
            _duplicatedFiles.ForEach(i =>
            {
                i.Checked = DuplicatesControler.Model.SelectAll;
            });

            CollectionViewSource.GetDefaultView(DuplicatesGrid.ItemsSource).Refresh();
        }

        private void ShowNotificationWin()
        {
            MainWindow mainWin = MainWindow.Instance();

            // No notification is shown when there is no main window or when the main window
            // reports that it is not ready for one.
            if (mainWin == null || !mainWin.IsReadyForNotificationWin(this))
            {
                return;
            }

            NotificationMsg msg = new NotificationMsg
            {
                NotificationStatus = NotificationStatus.Info,
                Text = ElreRo.Language.Resources.DuplicateFilesScan,
                Description = ElreRo.Language.Resources.DuplicatescanFinished,
                Btn2Action = () =>
                {
                    MainWindow.Instance()?.BringToFront();
                    mainWin.DuplicatesTab.IsSelected = true;
                },
                Btn2Title = ElreRo.Language.Resources.ViewResults
            };

            // Hides any earlier notification so that only one is shown at a time.
            _notificationWin?.HideWin();

            _notificationWin = NotificationWindowPool.Instance.Open(msg);
            _notificationWin.Show();
        }

        void FilesGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Each selection change starts from an empty duplicate list, no preview, and SelectAll
            // off, and then fills these from the new group.
            _duplicatedFiles.Clear();
            PreviewImage.Source = null;
            PreviewImagePlaceHolder.Visibility = Visibility.Visible;
            DuplicatesControler.Model.SelectAll = false;

            CcFile file = FilesGrid.SelectedItem as CcFile;

            if (file != null)
            {
                _duplicatedFiles.UnionWith(file.Duplicates);

                // Requests a square thumbnail of 256 by 256 pixels.
                int size = 256;

                // The preview uses the first duplicate in the set and is only tried when that file
                // still exists on disk.
                if (System.IO.File.Exists(_duplicatedFiles.First().FullPath))
                {
                    Bitmap thumb = WindowsThumbnailProvider.GetThumbnail(
                        _duplicatedFiles.First().FullPath,
                        size,
                        size,
                        ThumbnailOptions.None);

                    if (thumb != null)
                    {
                        PreviewImage.Source = thumb.ToImageSource();
                        // The bitmap is disposed once it has been turned into an image source.
                        thumb.Dispose();
                    }

                    // The placeholder is hidden whenever the file exists, even when no thumbnail
                    // was returned.
                    PreviewImagePlaceHolder.Visibility = Visibility.Hidden;
                }
            }

            listItemCheckBoxClick(null, null);
            CollectionViewSource.GetDefaultView(DuplicatesGrid.ItemsSource).Refresh();
        }

        void FilesGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenSelected(FilesGrid);
        }

        void Grid_Image_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The element's Tag carries the CcFile whose path is opened.
            CcFile file = (sender as FrameworkElement).Tag as CcFile;
            PathOpener.Instance.Open(file.FullPath);
        }

        void OpenSelected(ListView listView)
        {
            TryCatch.Exec(() =>
            {
                CcFile file = listView.SelectedItem as CcFile;

                if (file != null)
                {
                    PathOpener.Instance.Open(file.FullPath);
                }
            });
        }

        void AutoSelectClicked()
        {
            // In each group, every duplicate whose path differs from the group's own FullPath is
            // checked. For example, a group at path A with duplicates A, B and C ends with B and C
            // checked and A unchecked.
            DuplicatesControler.Model.Files.ForEach(f =>
            {
                f.Duplicates.ForEach(d => d.Checked = !f.FullPath.Equals(d.FullPath));
            });

            SetProperGrid();
            listItemCheckBoxClick(null, null);
        }

        void DeselectAllClicked()
        {
            DuplicatesControler.Model.Files.ForEach(f =>
            {
                // Clears every Checked flag in all groups, not only in the current tab.
                f.Duplicates.ForEach(d => d.Checked = false);
            });

            SetProperGrid();
            listItemCheckBoxClick(null, null);
        }

        /// <summary>
        /// Rebuilds two summaries from different scopes. The "selected of total" text covers only
        /// the groups in the current tab, while the remove-button size covers all groups.
        /// </summary>
        void listItemCheckBoxClick(object sender, EventArgs e)
        {
            CollectionViewSource.GetDefaultView(FilesGrid.ItemsSource).Refresh();

            SellectionInfo.Text = string.Empty;
            SellectionInfoMb.Text = string.Empty;

            IEnumerable<CcFile> files = getGridData();

            long fileSize = files.SelectMany(f => f.Duplicates.Where(d => d.Checked)).Sum(d => d.FileSize);
            // For example, two Images groups with 3 duplicates each and 2 checked show 2 of 6,
            // along with the summed size of those 2.
            int count = files.Sum(f => f.Duplicates.Count());
            int checkedCount = files.Sum(f => f.Duplicates.Count(d => d.Checked));

            if (checkedCount > 0)
            {
                SellectionInfo.Text = string.Format(ElreRo.Language.Resources.FilesSelectedNoSize, checkedCount, count);
                SellectionInfoMb.Text = fileSize.ConvertBytes();
            }

            long selectedSize = DuplicatesControler
                .Model.Files.SelectMany(f => f.Duplicates.Where(d => d.Checked))
                .Sum(d => d.FileSize);

            // When the checked files total zero bytes, the button shows the prompt text instead of
            // a size.
            if (selectedSize == 0)
            {
                RemoveSelected.Text = ElreRo.Language.Resources.SelectFilesToRemove;
                return;
            }

            RemoveSelected.Text = ElreRo.Language.Resources.Remove + " " + selectedSize.ConvertBytes();
        }

        void StartOverClicked()
        {
            // Clears the results flag, the folders and the files, so DisplayProperScreen falls
            // through to the no-folders panel.
            DuplicatesControler.Model.HaveResults = false;
            DuplicatesControler.Model.Folders.Clear();
            DuplicatesControler.Model.Files.Clear();
            DisplayProperScreen();
        }

        void RemoveSelectedClicked()
        {
            // Gathers the groups that have at least one checked duplicate. With none, the click
            // does nothing.
            HashSet<CcFile> checkedGroups = DuplicatesControler.Model.Files
                .Where(f => f.Duplicates.Any(d => d.Checked))
                .ToHashSet();

            if (!checkedGroups.Any())
            {
                return;
            }

            // Confirmation is asked only when some group would lose all of its duplicates.
            // Otherwise the deletion starts at once.
            if (checkedGroups.Any(f => f.Duplicates.All(d => d.Checked)))
            {
                ConfirmRemove(() =>
                {
                    DeleteSelectedFiles();
                });
            }
            else
            {
                DeleteSelectedFiles();
            }
        }

        void DeleteSelectedFiles()
        {
            // The row is saved because SetProperGrid resets the selection to 0, and it is
            // reassigned after the rebuild.
            int index = FilesGrid.SelectedIndex;

            DuplicatesControler.DeleteSelectedFiles();
            SetProperGrid();
            SetTabTitles(DuplicatesControler.Model.Files);
            listItemCheckBoxClick(null, null);
            CollectionViewSource.GetDefaultView(DuplicatesGrid.ItemsSource).Refresh();
            FilesGrid.SelectedIndex = index;
        }

        void ConfirmRemove(Action cofirmedAction)
        {
            // Only the Yes button (Button2) runs the confirmed action. No action is set for the No
            // button.
            PopUpModel popUpModel = new PopUpModel
            {
                Status = NotificationStatus.Warning,
                Title = ElreRo.Language.Resources.AreYouSure,
                Description = ElreRo.Language.Resources.FilesWillBeRemovedPermanently,
                Button1Title = ElreRo.Language.Resources.No,
                Button2Title = ElreRo.Language.Resources.Yes,
                Height = 250,
                Button2Action = () => { cofirmedAction.Invoke(); }
            };

            MainWindow.Instance()?.ShowPopUpPanel(new PopUpPanel(popUpModel));
        }

        void TabAllClicked()
        {
            UnselectAllTabs();
            // Each tab handler follows the same order: clear every tag, mark its own tag with 1,
            // rebind the grid, then restyle the tabs.
            TabAll.Tag = 1;

            SetProperGrid();
            SetTabStyles();
        }

        void TabImagesClicked()
        {
            UnselectAllTabs();
            TabImages.Tag = 1;

            SetProperGrid();
            SetTabStyles();
        }

        void TabMoviesClicked()
        {
            UnselectAllTabs();
            TabMovies.Tag = 1;

            SetProperGrid();
            SetTabStyles();
        }

        void TabAudioClicked()
        {
            UnselectAllTabs();
            TabAudio.Tag = 1;

            SetProperGrid();
            SetTabStyles();
        }

        void TabOtherClicked()
        {
            UnselectAllTabs();
            TabOther.Tag = 1;

            SetProperGrid();
            SetTabStyles();
        }

        void UnselectAllTabs()
        {
            TabAll.Tag = 0;
            TabImages.Tag = 0;
            TabMovies.Tag = 0;
            TabAudio.Tag = 0;
            TabOther.Tag = 0;
        }

        void SetTabStyles()
        {
            // The tab whose Tag is 1 gets the bottom-border style and the others get no border.
            // The selected row is then scrolled into view.
            CcButtonStyle selected = CcButtonStyle.WhiteBottomBorder;
            CcButtonStyle notSelected = CcButtonStyle.WhiteNoBorder;

            TabAll.ButtonStyle = (int)TabAll.Tag == 1 ? selected : notSelected;
            TabImages.ButtonStyle = (int)TabImages.Tag == 1 ? selected : notSelected;
            TabMovies.ButtonStyle = (int)TabMovies.Tag == 1 ? selected : notSelected;
            TabAudio.ButtonStyle = (int)TabAudio.Tag == 1 ? selected : notSelected;
            TabOther.ButtonStyle = (int)TabOther.Tag == 1 ? selected : notSelected;

            FilesGrid.ScrollIntoView(FilesGrid.SelectedItem);
        }

        void SetTabTitles(HashSet<CcFile> files)
        {
            // Each title shows the summed FileSizeWithDuplicates of the groups of that type. The
            // All title sums every group.
            TabAll.Text = ElreRo.Language.Resources.AllFiles + " (" + files.Sum(f => f.FileSizeWithDuplicates).ConvertBytes() + ")";
            TabImages.Text = ElreRo.Language.Resources.Images + " (" + files.Where(f => f.FileType == FileType.Image).Sum(f => f.FileSizeWithDuplicates).ConvertBytes() + ")";
            TabMovies.Text = ElreRo.Language.Resources.Movie + " (" + files.Where(f => f.FileType == FileType.Movie).Sum(f => f.FileSizeWithDuplicates).ConvertBytes() + ")";
            TabAudio.Text = ElreRo.Language.Resources.Audio + " (" + files.Where(f => f.FileType == FileType.Audio).Sum(f => f.FileSizeWithDuplicates).ConvertBytes() + ")";
            TabOther.Text = ElreRo.Language.Resources.Other + " (" + files.Where(f => f.FileType == FileType.Other).Sum(f => f.FileSizeWithDuplicates).ConvertBytes() + ")";
        }

        void SetProperGrid()
        {
            // data is a deferred query, so each Any() below evaluates it again against the current
            // files.
            IEnumerable<CcFile> data = getGridData();

            FilesGrid.ItemsSource = data;
            // Forces row 0 and then calls the selection handler directly, so the duplicates panel
            // always matches the rebuilt grid.
            FilesGrid.SelectedIndex = 0;
            CollectionViewSource.GetDefaultView(FilesGrid.ItemsSource).Refresh();
            FilesGrid_SelectionChanged(null, null);

            // Swaps between the no-results and results panels depending on whether the current tab
            // has any groups.
            NoResultsFoundPanel.Visibility = data.Any() ? Visibility.Collapsed : Visibility.Visible;
            ResultsFoundPanel.Visibility = data.Any() ? Visibility.Visible : Visibility.Collapsed;
        }

        IEnumerable<CcFile> getGridData()
        {
            // Tabs are checked in the order Images, Movies, Audio, Other, and the first one with
            // Tag 1 decides the filter. If none has Tag 1, the full Model.Files set itself is
            // returned.
            if ((int)TabImages.Tag == 1)
            {
                return DuplicatesControler.Model.Files.Where(f => f.FileType == FileType.Image);
            }

            if ((int)TabMovies.Tag == 1)
            {
                return DuplicatesControler.Model.Files.Where(f => f.FileType == FileType.Movie);
            }

            if ((int)TabAudio.Tag == 1)
            {
                return DuplicatesControler.Model.Files.Where(f => f.FileType == FileType.Audio);
            }

            if ((int)TabOther.Tag == 1)
            {
                return DuplicatesControler.Model.Files.Where(f => f.FileType == FileType.Other);
            }

            return DuplicatesControler.Model.Files;
        }
    }
}

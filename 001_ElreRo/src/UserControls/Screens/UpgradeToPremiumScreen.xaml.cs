/*
 * Shows the licensing screen. Depending on the stored app status it reveals either the purchase
 * panel (free or trial) or the subscribed panel (premium), and fills their texts from localized
 * resources that embed bracketed markers. Settings and engine-info events are handled through the
 * Dispatcher on the UI thread. They update the shared model, which is also the DataContext, and
 * rerun PrepareForDisplay. Buy, enter-key and deactivate actions open popups in the main window. A
 * successful activation or deactivation stores the parsed license on a background task, which
 * turns off premium-only protections when needed and asks the on-demand screen to refresh.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Common.Helpers;
using ElreRo.Common.LicenseHelper;
using ElreRo.Controllers;
using ElreRo.Extensions;
using ElreRo.Helpers;
using ElreRo.Language;
using ElreRo.UserControls.Panels;
using ElreRo.Windows;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace ElreRo.UserControls.Screens
{
    public partial class UpgradeToPremiumScreen : UserControl
    {
        /// <summary>
        /// Bound as the DataContext, read by the subscribed-panel text and handed to the support
        /// panel; EngineInfoReceived and SettingsModelUpdated write into it.
        /// </summary>
        public WriteUsMessageModel model = new WriteUsMessageModel();
        /// <summary>
        /// Tab to reselect when closing; while null, Close_Click falls back to the dashboard.
        /// </summary>
        private TabItem _returnItem;
        /// <summary>
        /// Points at the most recently constructed screen, assigned only after setup finishes.
        /// </summary>
        public static UpgradeToPremiumScreen Instance;
        public UpgradeToPremiumScreen()
        {
            InitializeComponent();
            UpgradeNowBtn.MouseUp += (s, e) => UpgradeNow_Click();
            WriteUsBtn.MouseUp += (s, e) => WriteUs_Click();
            DeactivateBtn.MouseUp += (s, e) => Deactivate_Click();
            BuyBtn.MouseUp += (s, e) => Buy_Click();
            EnterKeyBtn.MouseUp += (s, e) => EnterKey_Click();

            DataContext = model;

            TranslateTextBoxWithHyperLinks(MoneyBackGuaranteetextBox, ElreRo.Language.Resources.MoneyBackGuarantee);

            // PrepareForDisplay dereferences DataBaseControler.SettingsModel, so settings must
            // already be loaded when this control is constructed.
            PrepareForDisplay();

            // Later settings and engine updates re-render the screen through these handlers.
            DataBaseControler.SettingsReceived += new EventHandler(SettingsModelUpdated);
            UpdateControler.EngineInfoReceived += new EventHandler(EngineInfoReceived);

            Instance = this;
        }

        public void ShowSubscribe() => PrepareForDisplay();

        #region Texts
        /// <summary>
        /// Splits the text on square brackets; a piece holding a pipe becomes a hyperlink written
        /// as target|caption, any other piece becomes plain text. For example "Ask
        /// [requestKeyLink|here] now" gives "Ask ", a link captioned "here" to the trial page
        /// carrying the Base64 SrcId, and " now". Other targets go straight to the Uri constructor,
        /// which throws if they are not absolute URIs.
        /// </summary>
        private void TranslateTextBoxWithHyperLinks(TextBlock textBlock, string textToParse)
        {
            // Assigning Text replaces the existing inlines, so re-translating does not append to
            // old content.
            textBlock.Text = string.Empty;

            foreach (string inline in textToParse.Split(new char[] { '[', ']' }))
            {
                if (inline.Contains("|"))
                {
                    Hyperlink hyperlink = new Hyperlink();

                    string[] hyperLinkStrings = inline.Split(new char[] { '|' });

                    // Index 1 is the caption; anything after a second pipe is ignored.
                    hyperlink.Inlines.Add(hyperLinkStrings[1]);
                    if (hyperLinkStrings[0].Equals("requestKeyLink"))
                    {
                        hyperlink.NavigateUri = new Uri("https://www.vendor.example/trial/?platform=win&appid=" + StringExtension.Base64Encode(DataBaseControler.SettingsModel.SrcId));
                    }
                    else if (hyperLinkStrings[0].Equals("refundKeyLink"))
                    {
                        hyperlink.NavigateUri = new Uri("https://www.vendor.example/refund-policy/?platform=win");
                    }
                    else
                    {
                        hyperlink.NavigateUri = new Uri(hyperLinkStrings[0]);
                    }

                    hyperlink.Click += Hyperlink_RequestNavigate;
                    // Removes the dashed focus rectangle drawn around the link.
                    hyperlink.FocusVisualStyle = null;
                    textBlock.Inlines.Add(hyperlink);
                }
                else
                {
                    textBlock.Inlines.Add(inline);
                }
            }
        }

        /// <summary>
        /// Replaces every piece whose text exactly matches a public property name of model with
        /// that property's current value, e.g. "[LastVirusScan]" becomes the stored scan time;
        /// unmatched pieces are added as literal text without brackets. It only appends, so callers
        /// clear the TextBlock first, and a null value renders as empty text.
        /// </summary>
        private void TranslateWithModelProps(TextBlock textBlock, string textToParse)
        {
            var inlines = textToParse.Split(new char[] { '[', ']' });

            var props = model.GetType().GetProperties();

            foreach (string inline in inlines)
            {
                var prop = props.FirstOrDefault(p => p.Name.Equals(inline));

                if (prop != null)
                    textBlock.Inlines.Add($"{prop.GetValue(model)}");
                else
                    textBlock.Inlines.Add(inline);
            }
        }

        /// <summary>
        /// Outside trial the plain paragraph is used; in trial a remaining-time phrase is inserted
        /// into the paragraph's {0} placeholder.
        /// </summary>
        public void TranslateBuyPanel()
        {
            if (DataBaseControler.SettingsModel.AppStatus == Common.Enums.AppStatus.Trial)
            {
                string parahraph = ElreRo.Language.Resources.BuyPanelParagraph1Trial;

                var remained = 0;
                // Days left are truncated toward zero plus one: 2.3 days gives 3, 0.4 gives 1, 0.5
                // days past the end gives 1, 1.5 days past gives 0 and so "today". A missing end
                // date keeps 0, also "today".
                if (DataBaseControler.SettingsModel.TrialUntil != null)
                    remained = (int)((DateTime)DataBaseControler.SettingsModel.TrialUntil - DateTime.Now).TotalDays + 1;

                string timeRemained = "";
                if (remained <= 0)
                    timeRemained = ElreRo.Language.Resources.Today_Lowercase;
                else if (remained == 1)
                    timeRemained = $"{ElreRo.Language.Resources.In_Lowercase} {remained} {ElreRo.Language.Resources.Day_Lowercase}";
                else
                    timeRemained = $"{ElreRo.Language.Resources.In_Lowercase} {remained} {ElreRo.Language.Resources.Days_Lowercase}";

                TranslateTextBoxWithHyperLinks(BuyPanelMainText, string.Format(parahraph, timeRemained));
            }
            else
            {
                TranslateTextBoxWithHyperLinks(BuyPanelMainText, ElreRo.Language.Resources.BuyPanelParagraph1);
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Unlisted statuses leave the panels as they are. The buy-panel text is rebuilt on every
        /// call, even when that panel is hidden.
        /// </summary>
        public void PrepareForDisplay()
        {
            var status = DataBaseControler.SettingsModel.AppStatus;

            switch (status)
            {
                case Common.Enums.AppStatus.Free:
                case Common.Enums.AppStatus.Trial:
                    subscribePanel.Visibility = Visibility.Collapsed;
                    BuyPanel.Visibility = Visibility.Visible;
                    subscribedPanel.Visibility = Visibility.Collapsed;
                    break;
                case Common.Enums.AppStatus.Premium:
                    subscribePanel.Visibility = Visibility.Collapsed;
                    BuyPanel.Visibility = Visibility.Collapsed;
                    subscribedPanel.Visibility = Visibility.Visible;
                    // Cleared because TranslateWithModelProps only appends.
                    SubscribedPanelParagraph.Text = string.Empty;
                    TranslateWithModelProps(SubscribedPanelParagraph, ElreRo.Language.Resources.SubscribedPanelParagraph);
                    break;
                default:
                    break;
            }

            TranslateBuyPanel();
        }

        internal void EngineInfoReceived(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                var value = UpdateControler.EngineInfoModel;

                // Nothing changes unless both the engine info and its EngineInfo part are present.
                if (value != null && value.EngineInfo != null)
                {
                    // The pattern separates hours and minutes with a hyphen as well.
                    model.VirusDefinitionsDate = value.EngineInfo.UpdateTime.ToString("yyyy-MM-dd HH-mm");

                    if (value.History.ScanDate != null)
                        model.LastVirusScan = value.History.ScanDate.Value.ToString("yyyy-MM-dd HH-mm");
                    else
                        model.LastVirusScan = ElreRo.Language.Resources.NeverScanned;

                    model.BigFilesDeleted = value.History.BigFilesDeleted.ConvertBytes();
                    model.DuplicatesDeleted = value.History.DuplicatesDeleted.ConvertBytes();
                    model.TotalThreatsFound = value.History.TotalThreatsFound.ConvertCount();

                    // Summed in bytes before conversion, so the total is not a sum of two already
                    // rounded strings.
                    model.TotalDeleted = (value.History.BigFilesDeleted + value.History.DuplicatesDeleted).ConvertBytes();
                 
                    // These boxes are set directly in addition to the model properties.
                    DuplicatesDeletedTextBox.Text = model.DuplicatesDeleted;
                    TotalThreatsFoundTextBox.Text = model.TotalThreatsFound;
                    BigFilesDeletedTextBox.Text = model.BigFilesDeleted;
                }
            });
        }

        public void SettingsModelUpdated(object sender, EventArgs eventArgs)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Stores the enum name as text for display.
                model.AppStatus = $"{DataBaseControler.SettingsModel.AppStatus}";
                PrepareForDisplay();
            });
        }

        private void UpgradeNow_Click() => PrepareForDisplay();

        private void WriteUs_Click() => MainWindow.Instance()?.ShowPopUpPanel(new SupportPanel(model, DataBaseControler.HistoryList));

        public void Close_Click()
        {
            if (_returnItem != null)
            {
                _returnItem.IsSelected = true;
                return;
            }

            MainWindow.Instance()?.ShowDashboard();
        }

        private void EnterKey_Click() => MainWindow.Instance()?.ShowPopUpPanel(new EnterLicenseKeyPanel(ActivationResposeReceived));

        /// <summary>
        /// Callback from EnterLicenseKeyPanel. An empty error title for the status code counts as
        /// success; any other response leaves this screen unchanged. On success the license is
        /// saved off the UI thread, and a success popup is shown with Close_Click passed as its
        /// callback.
        /// </summary>
        private void ActivationResposeReceived(ActivateResponse response)
        {
            if (string.IsNullOrEmpty(response.status_code.GetErrorTitle()))
            {
                Task.Run(() =>
                {
                    SaveLicenceResponse(response);
                });

                var popUpp = new PopUpPanel(PopUpHelper.GetSuccessPopUp(ElreRo.Language.Resources.Success, ElreRo.Language.Resources.YourLicenseIsSuccessfullyActivated));
                // Built only to copy its size, so the result popup matches the key-entry panel.
                var licesnKeyPopUp = new EnterLicenseKeyPanel((ActivateResponse r) => { });

                popUpp.Width = licesnKeyPopUp.Width;
                popUpp.Height = licesnKeyPopUp.Height;

                MainWindow.Instance()?.ShowPopUpPanel(popUpp, () =>
                {
                    this.Close_Click();
                });
            }
        }

        /// <summary>
        /// Logs the click and tries to open the purchase page with the Base64 SrcId. Key entry
        /// opens afterwards whether or not the browser started, so a bought key can be pasted right
        /// away.
        /// </summary>
        private void Buy_Click()
        {
            AppCenterHelper.TrackEvent(Common.TrackEvent.BuyButtonClicked);

            try
            {
                UrlOpener.TryOpenUrl("https://buy.vendor.example/redir/?platform=win&srcid=" + StringExtension.Base64Encode(DataBaseControler.SettingsModel.SrcId));
            }
            catch (Exception ex)
            {
                AppCenterHelper.TrackError(new ApplicationException($"UpgradeToPremiumScreen.Buy_Click failed to open buy page in browser", ex));
            }

            EnterKey_Click();
        }

        /// <summary>
        /// Decrypts the stored license to get its activation key and requests deactivation. Status
        /// code 1009 counts as success; any other code or a null response swaps in a warning popup.
        /// An exception at any step sends the user back to the dashboard instead.
        /// </summary>
        private void Deactivate_Click()
        {
            TryCatch.Exec(() =>
            {
                var licenceInfo = LicenseValidator.Decrypt(DataBaseControler.SettingsModel.License);

                ActivateResponse response = LicenseValidator.Deactivate(licenceInfo.activation_key);

                var mainWindow = MainWindow.Instance();

                // Without a main window no popup is shown and no response is saved.
                if (mainWindow == null)
                    return;

                var popup = new PopUpPanel(PopUpHelper.GetSuccessPopUp(ElreRo.Language.Resources.Success, ElreRo.Language.Resources.YourLicenseIsSuccessfullyDeactivatedOnThisDevice));

                if (response != null && (int)response.status_code == 1009)
                {
                    Task.Run(() =>
                    {
                        SaveLicenceResponse(response);
                    });

                    mainWindow.ShowDashboard();
                }
                else
                {
                    popup = new PopUpPanel(PopUpHelper.GetWarningPopUp(ElreRo.Language.Resources.DeactivationFailed, ElreRo.Language.Resources.DeactivationFailedPleaseTryAgainLater));
                }

                var licenceKeyPopUp = new EnterLicenseKeyPanel((ActivateResponse r) => { });

                popup.Width = licenceKeyPopUp.Width;
                popup.Height = licenceKeyPopUp.Height;

                mainWindow.ShowPopUpPanel(popup, null);
            }, (ex) =>
            {
                MainWindow.Instance()?.ShowDashboard();
            });
        }

        /// <summary>
        /// Called from Task.Run by both activation and deactivation. It writes the parsed license
        /// into the shared settings; if premium features are then unavailable, real-time, web and
        /// anti-ransomware protection are switched off. Scan actions and PremiumWasBrought mirror
        /// availability. The on-demand screen refresh is sent back through the Dispatcher because
        /// this runs off the UI thread.
        /// </summary>
        private void SaveLicenceResponse(ActivateResponse response, bool validate = true)
        {
            if (DataBaseControler.SettingsModel == null)
                return;

            DataBaseControler.SettingsModel.License = LicenseValidator.ParseLicenseInfo(response, validate);

            if (DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable() == false)
            {
                DataBaseControler.SettingsModel.RealTimeScanEnabled = false;
                DataBaseControler.SettingsModel.WebProtectionEnabled = false;
                DataBaseControler.SettingsModel.AntiRansomwareEnabled = false;
            }

            DataBaseControler.SettingsModel.EnableScanActions = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable();
            DataBaseControler.SettingsModel.PremiumWasBrought = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable();

            Dispatcher.InvokeAsync(() =>
            {
                OnDemandScreen.Instance.SettingsModelUpdated(null, null);
            });
        }

        /// <summary>
        /// Compares the normalized absolute URI against the in-app command targets and opens any
        /// other link in the browser; marking the event handled stops further routing.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            var hyperLink = sender as Hyperlink;
            if (hyperLink != null)
            {
                if (hyperLink.NavigateUri.AbsoluteUri == "http://purchase/")
                {
                    Buy_Click();
                }
                else if (hyperLink.NavigateUri.AbsoluteUri == "http://enterkey/")
                {
                    EnterKey_Click();
                }
                else if (hyperLink.NavigateUri.AbsoluteUri == "http://requesttrial/")
                {
                    RequestTrial_click();
                }
                else if (hyperLink.NavigateUri.AbsoluteUri == "http://refundKeyLink/")
                {
                    UrlOpener.TryOpenUrl("https://www.vendor.example/refund-policy/?platform=win");
                }
                else
                {
                    UrlOpener.TryOpenUrl(hyperLink.NavigateUri.AbsoluteUri);
                }
            }

            e.Handled = true;
        }

        private void RequestTrial_click() => MainWindow.Instance()?.RequestTrialBtn_MouseUp();

        #endregion

        /// <summary>
        /// Sets where Close_Click returns to.
        /// </summary>
        internal void SetReturnScreen(TabItem returnItem)
        {
            _returnItem = returnItem;
        }
    }
}

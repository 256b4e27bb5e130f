/*
 * Shows the shared settings model in the general settings panel. It binds the model as DataContext
 * on the first SettingsReceived, then on each later one keeps the scan-action option in line with
 * premium availability. It also opens hyperlinks externally and shows the About popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using ElreRo.Common.Helpers;
using ElreRo.Controllers;
using ElreRo.Windows;

namespace ElreRo.UserControls.Panels;

/// <summary>
/// Interaction logic for SettingsGeneralPanel.xaml
/// </summary>
public partial class SettingsGeneralPanel : UserControl
{
    public SettingsGeneralPanel()
    {
        InitializeComponent();
        DataBaseControler.SettingsReceived += SettingsModelUpdated;
    }

    public void SettingsModelUpdated(object sender, EventArgs eventArgs)
    {
        Dispatcher.InvokeAsync(delegate
        {
            // DataContext is assigned only once; later events change values on the same model
            // rather than rebinding.
            if (DataContext == null)
            {
                DataContext = DataBaseControler.SettingsModel;
            }

            // Without premium, a stored EnableScanActions of true is forced back to false, so the
            // setting cannot stay on after premium is lost.
            if (DataBaseControler.SettingsModel.EnableScanActions && !DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
            {
                DataBaseControler.SettingsModel.EnableScanActions = false;
            }

            if (DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable())
            {
                ScanActionTextBox.Text = ElreRo.Language.Resources.ScanAction;
            }
            else
            {
                // The non-premium label appends the premium note in parentheses after the
                // scan-action text, both taken from the language resources.
                ScanActionTextBox.Text = ElreRo.Language.Resources.ScanAction + " (" + ElreRo.Language.Resources.PremiumFeatureNormalCase + ")";
            }

            // The checkbox is disabled without premium, which matches the forced false above.
            EnableScanActionsCheck.IsEnabled = DataBaseControler.SettingsModel.IsPremiumFeaturesAvailable();
        });
    }

    private void SendAnonymoseHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        UrlOpener.TryOpenUrl(e.Uri.AbsoluteUri);
        // Marking the event handled stops the hyperlink's own navigation once the URL has been
        // passed to UrlOpener.
        e.Handled = true;
    }

    private void About_MouseUp(object sender, MouseButtonEventArgs e)
    {
        MainWindow.Instance().ShowPopUpPanel(new AboutPanel());
    }
}

/*
 * Lets the user type an activation key and submits it to LicenseValidator.ActivateAsync, showing a
 * spinner and a status message while it runs. A submission starts from the send button, from
 * Return in the key box, or automatically when the text reaches 18 characters. The
 * _validatingLicense flag allows one activation in flight at a time and keeps the button disabled
 * meanwhile; the completion handler resets it on the UI thread. A response that passes the null,
 * input-error and server-error checks has its status-code title shown and is handed to the
 * callback given to the constructor.
 */
using ElreRo.Common;
using ElreRo.Common.Entities;
using ElreRo.Extensions;
using ElreRo.Windows;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ElreRo.UserControls.Screens
{
    public partial class EnterLicenseKeyPanel
    {
        /// <summary>
        /// Receives each response that passes the null and error checks; it is invoked with ?. so a
        /// null callback is tolerated.
        /// </summary>
        private Action<ActivateResponse> _handleActivationResponse;
        /// <summary>
        /// True from the start of Active_Click until the dispatched completion handler's finally
        /// block runs; Active_Click and enableDisableButton both read it.
        /// </summary>
        private bool _validatingLicense;

        public EnterLicenseKeyPanel(Action<ActivateResponse> handleActivationResponse)
        {
            _handleActivationResponse = handleActivationResponse;
            InitializeComponent();
            SendEmailBtn.MouseUp += (s, e) => Active_Click();
            CancelBtn.MouseUp += (s, e) => Cancel_Click();
            // Starts disabled because the key box is empty; enableDisableButton, called on every
            // text change, enables it once text exists.
            SendEmailBtn.IsEnabled = false;
            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtKey.Focus();
        }

        private void Active_Click()
        {
            // Stops a second request while one is outstanding, for example an auto-submit from the
            // text-change handler overlapping a click.
            if (_validatingLicense)
            {
                return;
            }

            _validatingLicense = true;
            enableDisableButton();

            ValidationSpinner.Visibility = Visibility.Visible;
            ValidationError.Text = ElreRo.Language.Resources.ValidatingLicenseKey;
            ValidationError.Foreground = new SolidColorBrush(Colors.Black);

            // The key is lowercased before sending. The completion callback may run off the UI
            // thread, so every control update is marshalled through Dispatcher.InvokeAsync.
            ElreRo.Common.LicenseHelper.LicenseValidator.ActivateAsync(txtKey.Text.ToLower(), response =>
            {
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        if (response == null)
                        {
                            ValidationSpinner.Visibility = Visibility.Collapsed;
                            ValidationError.Foreground = new SolidColorBrush(Colors.Red);
                            ValidationError.Text = ElreRo.Language.Resources.ServerErrorPleaseTryAgainInFewMinutes;
                            return;
                        }

                        if (response.inputerror)
                        {
                            ValidationSpinner.Visibility = Visibility.Collapsed;
                            ValidationError.Foreground = new SolidColorBrush(Colors.Red);
                            ValidationError.Text = ElreRo.Language.Resources.PleaseEnterValidActivationKey;
                            return;
                        }

                        if (response.server_error)
                        {
                            ValidationSpinner.Visibility = Visibility.Collapsed;
                            ValidationError.Foreground = new SolidColorBrush(Colors.Red);
                            ValidationError.Text = ElreRo.Language.Resources.ServerErrorPleaseTryAgainInFewMinutes;
                            return;
                        }

                        // The message is set before the callback runs; an empty title means no
                        // error, so the text keeps its current black colour.
                        ValidationError.Text = response.status_code.GetErrorTitle();
                        _handleActivationResponse?.Invoke(response);
                        ValidationSpinner.Visibility = Visibility.Collapsed;
                        if (!string.IsNullOrEmpty(ValidationError.Text))
                        {
                            ValidationError.Foreground = new SolidColorBrush(Colors.Red);
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        // Runs on every exit path, including the early returns above, so the
                        // button becomes usable again after any outcome.
                        _validatingLicense = false;
                        enableDisableButton();
                    }
                });
            });
        }

        private void KeyUp(object sender, KeyEventArgs e)
        {
            // Return submits only when the button is enabled, that is, when text is present and no
            // validation is running.
            if (SendEmailBtn.IsEnabled && e.Key == Key.Return)
            {
                Active_Click();
            }
        }

        private void Cancel_Click()
        {
            MainWindow.Instance()?.HidePopUpPanel();
        }

        private void txtKey_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            enableDisableButton();
            // Any length other than 18 shows the invalid-key message and does not submit; for
            // example, 17 characters show the error, and typing the 18th triggers Active_Click.
            if (txtKey.Text.Length != 18)
            {
                ValidationSpinner.Visibility = Visibility.Collapsed;
                ValidationError.Foreground = new SolidColorBrush(Colors.Red);
                ValidationError.Text = ElreRo.Language.Resources.PleaseEnterValidActivationKey;
                return;
            }

            // At 18 characters the button is enabled unless a validation is already running, in
            // which case nothing new is submitted.
            if (SendEmailBtn.IsEnabled)
            {
                ValidationError.Text = string.Empty;
                Active_Click();
            }
        }

        private void enableDisableButton()
        {
            if (_validatingLicense)
            {
                SendEmailBtn.IsEnabled = false;
                return;
            }
            // Enabled for any non-empty text, so a short key can still be sent by click or Return;
            // the 18-character check governs only the auto-submit.
            SendEmailBtn.IsEnabled = txtKey.Text.Length > 0;
        }
    }
}

/*
 * Shows support text in a window that closes on Escape, on losing focus or via its close button.
 * When loaded, a background task splits the text into lines, drops empty ones and appends each
 * line to txtMessage on the UI thread, waiting for each append.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ElreRo.Windows
{
    public partial class SuportInfoWin
    {
        /// <summary>
        /// Set once closing starts, so Deactivated does not call Close again and the append loop
        /// stops early and clears the text.
        /// </summary>
        private bool _closing;

        public SuportInfoWin(string info)
        {
            InitializeComponent();

            Deactivated += (s, e) =>
            {
                if (_closing)
                {
                    return;
                }
                Close();
            };

            KeyUp += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            };

            Closing += (s, e) =>
            {
                _closing = true;
            };

            Closed += (s, e) =>
            {
                txtMessage.Text = "";
            };

            Loaded += async (s, e) =>
            {
                await Task.Run(async () =>
                {
                    // Splits on Environment.NewLine; each line is added back with a line break.
                    foreach (string line in info.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (_closing)
                        {
                            Dispatcher.InvokeAsync(() =>
                            {
                                txtMessage.Text = "";
                            });
                            break;
                        }
                        await Dispatcher.InvokeAsync(() =>
                        {
                            txtMessage.AppendText($"{line}{Environment.NewLine}");
                        });
                    }
                });
            };
        }

        public void CloseBtnClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}

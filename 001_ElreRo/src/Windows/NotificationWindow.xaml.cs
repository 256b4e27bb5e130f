/*
 * Shows one notification toast built from a NotificationMsg, and the same window can be reused for
 * later messages. The constructor sets up a one-minute, one-shot timer and mouse handlers, then
 * calls Init. Init stores the message and fills buttons, texts, icons and extra-property rows
 * through InitControls and the status-specific Show methods, then queues PositionWindow. Hovering
 * stops the timer and leaving restarts it; when it fires, messages with AutoClose are hidden via
 * HideWin. HideWin hides rather than closes, sets IsClosed, unhooks handlers and drops the
 * message, so a later Init can show the window again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ElreRo.Windows
{
    public partial class NotificationWindow
    {
        #region Fields

        /// <summary>
        /// Static, so the constructors of all notification windows run one at a time, not just
        /// calls on one instance.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Statuses that are placed by WindowStartupLocation instead of in the bottom-right corner
        /// of the primary screen.
        /// </summary>
        private readonly List<Common.Enums.NotificationStatus> _centerScreenTypes = new List<Common.Enums.NotificationStatus>
        {
            Common.Enums.NotificationStatus.WebBlocked, Common.Enums.NotificationStatus.RealTimeBlocked, Common.Enums.NotificationStatus.ArwBlocked
        };
        /// <summary>
        /// Auto-hide countdown; it runs only while the pointer is outside the window and is
        /// restarted on each Init.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Current message; set to null by HideWin, which is why the timer and button handlers read
        /// it with the ?. operator.
        /// </summary>
        private Common.Entities.NotificationMsg _notificationMsg;
        /// <summary>
        /// Value TextBlocks of the extra-property rows, in the order ExtraProps enumerates; its
        /// count decides whether rows are refilled or rebuilt.
        /// </summary>
        private List<System.Windows.Controls.TextBlock> _extraPropsControls = new List<System.Windows.Controls.TextBlock>();

        /// <summary>
        /// Reset on each Init, so on a reused window it holds the time of the latest message, not
        /// of construction.
        /// </summary>
        public DateTime CreationTime = DateTime.Now;

        #endregion Fields

        #region Constructor
        public NotificationWindow(Common.Entities.NotificationMsg notificationMsg)
        {
            lock (_lock)
            {
                _timer = new System.Timers.Timer();
                // 60000 ms is one minute; with AutoReset false, Elapsed fires once per Start.
                _timer.Interval = 60000;
                _timer.Elapsed += timer_Elapsed;
                _timer.AutoReset = false;
                MouseEnter += NotificationWindow_MouseEnter;
                MouseLeave += NotificationWindow_MouseLeave;
                // The named controls used below exist only after InitializeComponent has run.
                InitializeComponent();
                // Kept hidden, so IsChecked stays at its initial value unless set elsewhere;
                // HideWin still reads it.
                turnOffNotificationsCheckBox.Visibility = System.Windows.Visibility.Hidden;
                Init(notificationMsg);
            }
        }


        #endregion Constructor

        #region Properties

        /// <summary>
        /// True after HideWin and false again after Init.
        /// </summary>
        public bool IsClosed { get; private set; }

        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Runs on the UI thread; the settings and timer paths reach it through the Dispatcher.
        /// When the turn-off box is checked, GameMode is switched on and the settings model is
        /// passed to RequestSettings.
        /// </summary>
        internal void HideWin()
        {
            Hide();
            Controllers.DataBaseControler.FastSettingsChanged -= DataBaseControler_FastSettingsChanged;
            if (turnOffNotificationsCheckBox.IsChecked.GetValueOrDefault())
            {
                Controllers.DataBaseControler.SettingsModel.GameMode = true;
                Controllers.DataBaseControler.RequestSettings(Controllers.DataBaseControler.SettingsModel);
            }
            IsClosed = true;
            CloseBtn.MouseUp -= CloseBtn_MouseUp;
            // Once this is null, a timer tick on this window sees AutoClose as false and does
            // nothing.
            _notificationMsg = null;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Turning GameMode on hides this notification; Dispatcher.Invoke runs HideWin on the
        /// window's thread and waits for it.
        /// </summary>
        private void DataBaseControler_FastSettingsChanged(object sender, EventArgs e)
        {
            if (Controllers.DataBaseControler.SettingsModel.GameMode)
            {
                Dispatcher.Invoke(HideWin);
            }
        }

        private void NotificationWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Start after Stop counts the full minute again, so the toast stays one minute after
            // the pointer leaves.
            _timer?.Start();
        }

        private void NotificationWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _timer?.Stop();
        }

        /// <summary>
        /// Can be called again on an existing window to reuse it. When as many extra rows already
        /// exist, they are refilled rather than rebuilt, and the window stays visible.
        /// </summary>
        internal void Init(Common.Entities.NotificationMsg notificationmsg)
        {
            IsClosed = false;
            CreationTime = DateTime.Now;
            _notificationMsg = notificationmsg;

            // Before any extra-property rows exist the window is made invisible, and
            // PositionWindow shows it again once it has been placed.
            if (!_extraPropsControls.Any())
            {
                Opacity = 0;
            }

            // Block statuses are centred; all other statuses keep the placement that
            // PositionWindow sets.
            if (_centerScreenTypes.Contains(_notificationMsg.NotificationStatus))
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }

            InitControls();

            // Queued on the dispatcher, so positioning runs after Init has returned.
            Dispatcher.InvokeAsync(PositionWindow);

            // Stop then Start restarts the full minute when a reused window gets a new message.
            _timer?.Stop();
            _timer?.Start();
            if (_notificationMsg == null)
            {
                HideWin();
                return;
            }

            Topmost = true;
            if (_notificationMsg.HideCloseButton)
            {
                CloseBtn.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                CloseBtn.Visibility = System.Windows.Visibility.Visible;
                // HideWin removes this handler again, so each show and hide cycle adds and removes
                // one subscription.
                CloseBtn.MouseUp += CloseBtn_MouseUp;
            }
            // Paired with the removal in HideWin.
            Controllers.DataBaseControler.FastSettingsChanged += DataBaseControler_FastSettingsChanged;
        }

        private void CloseBtn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HideWin();
        }

        private void PositionWindow()
        {
            if (this == null)
            {
                return;
            }

            // TransformFromDevice maps device pixels, as Screen.WorkingArea reports them, to WPF
            // units; with no presentation source yet the method returns early and Opacity is left
            // unchanged.
            var dpiTransform = System.Windows.PresentationSource.FromVisual(this)?.CompositionTarget.TransformFromDevice;
            if (!dpiTransform.HasValue)
            {
                return;
            }

            // For centre types, workingArea and center are computed but never applied. Placement is
            // left to WindowStartupLocation.
            if (_centerScreenTypes.Contains(_notificationMsg.NotificationStatus))
            {
                var workingArea = System.Windows.Forms.Screen.FromRectangle(new Rectangle(new Point(0, 0), new Size(0, 0))).WorkingArea;
                var center = dpiTransform.Value.Transform(new System.Windows.Point(workingArea.Width / 2, workingArea.Height / 2));
            }
            else
            {
                // Non-centre statuses always go to the primary screen, whatever screen the window
                // is on.
                var workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                // At 150% scaling a working-area corner at 2880,1680 pixels becomes 1920,1120
                // units.
                var corner = dpiTransform.Value.Transform(new System.Windows.Point(workingArea.Right, workingArea.Bottom));
                // The toast keeps a 15-unit gap from the corner; with corner.X 1920 and
                // ActualWidth 400, Left is 1505.
                Left = corner.X - ActualWidth - 15;
                Top = corner.Y - ActualHeight - 15;
            }
            // Shows the window after placement, and also for centre statuses, which are not moved
            // here.
            Opacity = 1;
        }

        private void InitControls()
        {
            // An empty CloseTitle keeps the close button's existing text.
            if (!string.IsNullOrEmpty(_notificationMsg.CloseTitle))
            {
                CloseBtn.Text = _notificationMsg.CloseTitle;
            }
            Action1Btn.Text = _notificationMsg.Btn1Title;
            Action2Btn.Text = _notificationMsg.Btn2Title;
            // A button with an empty or null title is hidden and gets no click action.
            Action1Btn.Visibility = string.IsNullOrEmpty(Action1Btn.Text) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            Action2Btn.Visibility = string.IsNullOrEmpty(Action2Btn.Text) ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;

            if (Action1Btn.Visibility == System.Windows.Visibility.Visible && _notificationMsg.Btn1Action != null)
            {
                // The button runs the message's action and then hides the window.
                Action1Btn.MouseUp += (s, e) =>
                {
                    _notificationMsg?.Btn1Action.Invoke();
                    HideWin();
                };
            }
            if (Action2Btn.Visibility == System.Windows.Visibility.Visible && _notificationMsg.Btn2Action != null)
            {
                Action2Btn.MouseUp += (s, e) =>
                {
                    _notificationMsg?.Btn2Action.Invoke();
                    HideWin();
                };
            }
            // Both icons are reset here and set again below for the statuses that show them.
            SucessCanvas.Visibility = System.Windows.Visibility.Hidden;
            WarningCanvas.Visibility = System.Windows.Visibility.Hidden;

            // First choice by status sets the texts: block and update statuses take their own Show
            // method, any other status shows the message's Text and Description as given.
            if (_notificationMsg.NotificationStatus == Common.Enums.NotificationStatus.WebBlocked)
            {
                ShowWebBlock();
            }
            else if (_notificationMsg.NotificationStatus == Common.Enums.NotificationStatus.ArwBlocked)
            {
                ShowArwBlock();
            }
            else if (_notificationMsg.NotificationStatus == Common.Enums.NotificationStatus.RealTimeBlocked)
            {
                ShowRealTimeBlock();
            }
            else if (_notificationMsg.NotificationStatus == Common.Enums.NotificationStatus.UpdateAvailable)
            {
                ShowUpdateAvailableBlock();
            }
            else
            {
                NotificationDescription.Text = _notificationMsg.Description;
                NotificationText.Text = _notificationMsg.Text;
            }

            // Second choice by status sets the icon; ArwBlocked also gets shorter buttons with a
            // tighter text margin.
            if (_notificationMsg.NotificationStatus == Common.Enums.NotificationStatus.Warning)
            {
                WarningCanvas.Visibility = System.Windows.Visibility.Visible;
            }
            else if (_notificationMsg.NotificationStatus == Common.Enums.NotificationStatus.Success)
            {
                WarningCanvas.Visibility = System.Windows.Visibility.Hidden;
                SucessCanvas.Visibility = System.Windows.Visibility.Visible;
            }
            else if (_notificationMsg.NotificationStatus == Common.Enums.NotificationStatus.ArwBlocked)
            {
                WarningCanvas.Visibility = System.Windows.Visibility.Visible;
                CloseBtn.Height = 25;
                Action2Btn.Height = 25;
                CloseBtn.TextMargin = new System.Windows.Thickness(10, -2, 10, 0);
                Action2Btn.TextMargin = new System.Windows.Thickness(10, -2, 10, 0);
            }
            // A Width in the message overrides the current width, including the 490 set for
            // UpdateAvailable.
            Width = _notificationMsg.Width.HasValue ? _notificationMsg.Width.Value : Width;
            // Text width is the window width less 60 and less the visible icon's width; with Width
            // 400 and a 40-wide warning icon it is 300.
            NotificationText.Width = Width - 60;
            NotificationText.Width -= SucessCanvas.Visibility == System.Windows.Visibility.Visible ? SucessCanvas.Width : 0;
            NotificationText.Width -= WarningCanvas.Visibility == System.Windows.Visibility.Visible ? WarningCanvas.Width : 0;
        }
        /// <summary>
        /// Web blocks show fixed resource texts and the message's extra properties as rows.
        /// </summary>
        private void ShowWebBlock()
        {
            WarningCanvas.Visibility = System.Windows.Visibility.Visible;
            NotificationText.Text = ElreRo.Language.Resources.ThreatBlockedByWebProtection;
            NotificationDescription.Text = ElreRo.Language.Resources.WebProtectionBlockedLongMessage;
            // The existing value blocks are reused by position when the new message has as many
            // extra props; otherwise they are built again. Keys are not updated on reuse.
            if (_extraPropsControls.Count == _notificationMsg.ExtraProps.Count)
            {
                // Values come in the same enumeration order that DisplayExtraParams used to build
                // the rows, so index i matches row i.
                var props = _notificationMsg.ExtraProps.Values.ToList();
                for (int i = 0; i < props.Count(); i++)
                {
                    _extraPropsControls[i].Text = props[i];
                    _extraPropsControls[i].ToolTip = props[i];
                }
            }
            else
            {
                DisplayExtraParams();
            }
        }

        /// <summary>
        /// Same as ShowWebBlock with the anti-ransomware texts.
        /// </summary>
        private void ShowArwBlock()
        {
            WarningCanvas.Visibility = System.Windows.Visibility.Visible;
            NotificationText.Text = ElreRo.Language.Resources.ThreatBlockedByAntiRansomware;
            NotificationDescription.Text = ElreRo.Language.Resources.ElreRoHasBlockedLongMessage;
            if (_extraPropsControls.Count == _notificationMsg.ExtraProps.Count)
            {
                var props = _notificationMsg.ExtraProps.Values.ToList();
                for (int i = 0; i < props.Count(); i++)
                {
                    _extraPropsControls[i].Text = props[i];
                    _extraPropsControls[i].ToolTip = props[i];
                }
            }
            else
            {
                DisplayExtraParams();
            }
        }

        /// <summary>
        /// Same as ShowWebBlock, but the description comes from the message.
        /// </summary>
        private void ShowRealTimeBlock()
        {
            WarningCanvas.Visibility = System.Windows.Visibility.Visible;
            NotificationText.Text = ElreRo.Language.Resources.ThreatBlockedByRealTimeProtection;
            NotificationDescription.Text = _notificationMsg.Description;
            if (_extraPropsControls.Count == _notificationMsg.ExtraProps.Count)
            {
                var props = _notificationMsg.ExtraProps.Values.ToList();
                for (int i = 0; i < props.Count(); i++)
                {
                    _extraPropsControls[i].Text = props[i];
                    _extraPropsControls[i].ToolTip = props[i];
                }
            }
            else
            {
                DisplayExtraParams();
            }
        }

        /// <summary>
        /// Sets width 490 and shows the message's own texts; no extra rows are shown.
        /// </summary>
        private void ShowUpdateAvailableBlock()
        {
            Width = 490;
            NotificationDescription.Text = _notificationMsg.Description;
            NotificationText.Text = _notificationMsg.Text;
        }

        /// <summary>
        /// Rebuilds the rows: each key sits left in a DockPanel, its value in a TextBlockTrimmer
        /// with a middle ellipsis and a tooltip, then a 10-unit spacer.
        /// </summary>
        private void DisplayExtraParams()
        {
            // Panel and list are cleared together so the list keeps matching the rows on screen.
            ExtraParamsPanel.Children.Clear();
            _extraPropsControls.Clear();
            ExtraParamsPanel.Visibility = System.Windows.Visibility.Visible;
            foreach (var prop in _notificationMsg.ExtraProps)
            {
                var propKey = new System.Windows.Controls.TextBlock()
                {
                    Style = (System.Windows.Style)FindResource("Text13Gray"),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Text = prop.Key,
                    Margin = new System.Windows.Thickness(0, 0, 10, 0)
                };
                var trimmerPar = new UserControls.Controls.TextBlockTrimmer()
                {
                    EllipsisPosition = UserControls.Controls.EllipsisPosition.Middle,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Right
                };
                var propValue = new System.Windows.Controls.TextBlock()
                {
                    Style = (System.Windows.Style)FindResource("Text13Bold"),
                    TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
                    Text = prop.Value,
                    ToolTip = prop.Value
                };
                // Only value blocks are tracked; keys are set once here.
                _extraPropsControls.Add(propValue);
                trimmerPar.Content = propValue;
                var dp = new System.Windows.Controls.DockPanel();
                dp.Children.Add(propKey);
                dp.Children.Add(trimmerPar);

                ExtraParamsPanel.Children.Add(dp);
                ExtraParamsPanel.Children.Add(new System.Windows.Shapes.Rectangle() { Height = 10 });
            }
            GC.Collect();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so HideWin is queued to the
        /// UI thread.
        /// </summary>
        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_notificationMsg?.AutoClose ?? false)
            {
                Dispatcher.InvokeAsync(HideWin);
            }
        }

        /// <summary>
        /// Same effect as CloseBtn_MouseUp.
        /// </summary>
        private void CloseButtonClicked(object sender, EventArgs e)
        {
            HideWin();
        }
        #endregion Private Methods

    }
}

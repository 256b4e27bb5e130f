/*
 * A toggle-switch control: flipping IsChecked runs a property-changed callback that animates an
 * inner box's color and margin and then raises Checked2 or Unchecked, followed by Click. GetColor
 * picks the color from the enabled, checked and paused state, and also sets Opacity as a side
 * effect. Animation work is always queued on the application dispatcher, so it can be started from
 * a background task. The constructor paints the initial colors and knob position before it
 * subscribes to IsEnabledChanged.
 */
using ElreRo.Classes;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace ElreRo.UserControls.Controls
{
    /// <summary>
    /// Interaction logic for CcCheckBox.xaml
    /// </summary>
    public partial class CcCheckBox : UserControl
    {
        public CcCheckBox()
        {
            InitializeComponent();
            // Called directly with a null sender so the initial colors are applied before the
            // handler is subscribed to IsEnabledChanged.
            CcCheckBox_IsEnabledChanged(null, default);

            // Bindings inside Grid then resolve against this control's own properties.
            Grid.DataContext = this;

            // Moves the knob to match the starting IsChecked value, which is false by default.
            Animate(this.IsChecked);

            IsEnabledChanged += CcCheckBox_IsEnabledChanged;
        }

        /// <summary>
        /// One shared brush instance is assigned to the border, the inner box and the Paused
        /// element, so all three show the same color.
        /// </summary>
        private void CcCheckBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SolidColorBrush brush = new SolidColorBrush(GetColor());
            Border.BorderBrush = brush;
            InnerBox.Fill = brush;
            Paused.Foreground = brush;

            SetPausedVisibility();
        }

        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked",
                                        typeof(bool),
                                        typeof(CcCheckBox),
                                        new FrameworkPropertyMetadata(false,
                                                                      new PropertyChangedCallback(OnIsCheckedPropertyChanged)));
        /// <summary>
        /// IsPaused shares OnIsCheckedPropertyChanged, so changing it also re-runs the animation
        /// and raises the events based on IsChecked.
        /// </summary>
        public static readonly DependencyProperty IsPausedProperty =
            DependencyProperty.Register("IsPaused",
                                        typeof(bool),
                                        typeof(CcCheckBox),
                                        new FrameworkPropertyMetadata(false,
                                                                      new PropertyChangedCallback(OnIsCheckedPropertyChanged)));
        /// <summary>
        /// Checked uses the same callback too. It is not the same property as IsChecked.
        /// </summary>
        public static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register("Checked",
                                        typeof(bool),
                                        typeof(CcCheckBox),
                                        new FrameworkPropertyMetadata(false,
                                                                      new PropertyChangedCallback(OnIsCheckedPropertyChanged)));
        /// <summary>
        /// The brush is read from application resources on every access; this fails if "BlueColor"
        /// is missing or is not a SolidColorBrush.
        /// </summary>
        private Color CheckedColor =>((SolidColorBrush)Application.Current.Resources["BlueColor"]).Color;
        private Color UnheckedColor = (Color)ColorConverter.ConvertFromString("#292E33");
        private Color DisabledColor = Colors.LightGray;
        private Color PausedColor = Colors.Orange;
        /// <summary>
        /// The duration is in seconds and applies to both the color and the margin animations.
        /// </summary>
        public static readonly double AnimationDuration = 0.15;
        /// <summary>
        /// The knob keeps a 4 margin on the near side and 32 on the far side; checked gives Left
        /// 32, Right 4, and unchecked gives Left 4, Right 32.
        /// </summary>
        private const int marginSmall = 4;
        private const int marginBig = 32;

        public bool IsPaused
        {
            get { return (bool)GetValue(IsPausedProperty); }
            set { SetValue(IsPausedProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// This does the same work as OnIsCheckedPropertyChanged, but calls Animate synchronously.
        /// </summary>
        public static void OnIsEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            //if sender not yeld initialized do not try to animate;
            //other while the PropertyChanged handler is still attached it will be invoked after constructor has completed
            //and we will have incorect state e.g. border color shown differently that IsChecked actually is

            CcCheckBox checkBox = (CcCheckBox)sender;
            if (checkBox.Grid != null)
            {
                checkBox.Animate(checkBox.IsChecked);

                if (checkBox.IsChecked)
                {
                    checkBox.Checked2?.Invoke(checkBox, null);
                }
                else
                {
                    checkBox.Unchecked?.Invoke(checkBox, null);
                }

                checkBox.Click?.Invoke(checkBox, null);
            }
        }

        /// <summary>
        /// Disabled takes priority over unchecked, which takes priority over checked. Opacity is
        /// reset to 1 on every call and drops to 0.5 only when the control is enabled, checked and
        /// paused.
        /// </summary>
        public Color GetColor()
        {
            Opacity = 1;

            if (!IsEnabled)
            {
                return DisabledColor;
            }

            if (!IsChecked)
            {
                return UnheckedColor;
            }

            if (IsPaused)
            {
                Opacity = 0.5;
            }

            return CheckedColor;
        }

        /// <summary>
        /// async void: the animation is started through Task.Run, and the events are raised after
        /// the await completes.
        /// </summary>
        public static async void OnIsCheckedPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            //if sender not yeld initialized do not try to animate;
            //other while the PropertyChanged handler is still attached it will be invoked after constructor has completed
            //and we will have incorect state e.g. border color shown differently that IsChecked actually is

            CcCheckBox checkBox = (CcCheckBox)sender;
            if (checkBox.Grid != null)
            {
                // This is captured before the await so the animation targets the value that
                // triggered this callback.
                bool  _checked = checkBox.IsChecked;
                await Task.Run(() =>
                {
                    checkBox.Animate(_checked);
                });

                // IsChecked is read again here, so if it changed during the await, the event
                // raised reflects the newer value.
                if (checkBox.IsChecked)
                {
                    checkBox.Checked2?.Invoke(checkBox, null);
                }
                else
                {
                    checkBox.Unchecked?.Invoke(checkBox, null);
                }

                checkBox.Click?.Invoke(checkBox, null);
            }
        }

        /// <summary>
        /// From is the inner box's current color and To comes from GetColor, which also updates
        /// Opacity. The same animation object is started on both brushes.
        /// </summary>
        private void AnimateColorTo(Color color)
        {
            ColorAnimation animation = new ColorAnimation();
            animation.From = ((SolidColorBrush)InnerBox.Fill).Color;
            animation.To = GetColor();
            animation.Duration = TimeSpan.FromSeconds(AnimationDuration);
            Border.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
            InnerBox.Fill.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }

        private void SetPausedVisibility()
        {
            Paused.Visibility = Visibility.Hidden;
        }

        private void Animate(bool ckecked)
        {
            // InvokeAsync queues the work and returns at once, which lets Animate be called from
            // the Task.Run thread.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                SetPausedVisibility();
                AnimateColorTo(ckecked ? CheckedColor : UnheckedColor);
                Animator.MarginAnimation animation = new Animator.MarginAnimation();
                // Starting from the current margin lets a toggle made mid-animation continue from
                // where the knob is.
                animation.From = InnerBox.Margin;
                animation.To = new Thickness()
                {
                    Left = ckecked ? marginBig : marginSmall,
                    Top = marginSmall,
                    Right = ckecked ? marginSmall : marginBig,
                    Bottom = marginSmall
                };
                animation.Duration = TimeSpan.FromSeconds(AnimationDuration);
                InnerBox.BeginAnimation(FrameworkElement.MarginProperty, animation);
            });
        }

        /// <summary>
        /// These events are raised with null arguments after each change that reaches
        /// OnIsCheckedPropertyChanged once Grid exists; Click follows either Checked2 or Unchecked.
        /// </summary>
        public event EventHandler<RoutedEventArgs> Checked2;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Click;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Toggling the property routes through OnIsCheckedPropertyChanged, which animates the
            // control and raises the events.
            IsChecked = !IsChecked;
        }
    }
}

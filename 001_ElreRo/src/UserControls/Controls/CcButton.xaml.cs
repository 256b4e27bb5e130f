/*
 * Draws a clickable button whose look comes from a fixed set of styles and follows the pointer.
 * Each CcButtonStyle maps to a container of Border and TextBlock styles built once by Make. Mouse
 * and enabled-state events call SetState, which picks the style pair for the current state and
 * applies it to the named border and text. Changing ButtonStyle reapplies the current state, so a
 * new style shows at once.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ElreRo.Common.Entities;
using ElreRo.Enums;
using ElreRo.Helpers;

namespace ElreRo.UserControls.Controls
{
    /// <summary>
    /// Interaction logic for CcButton.xaml. Users take clicks from MouseUp, which a disabled
    /// button does not raise.
    /// </summary>
    public partial class CcButton : UserControl
    {
        /// <summary>
        /// Built once per process; a CcButtonStyle value missing from this table makes SetState
        /// throw KeyNotFoundException. BrushConverter parses the colour strings, so both named
        /// colours and #RRGGBB work.
        /// </summary>
        private static readonly Dictionary<CcButtonStyle, CcButtonStyleContainer> Styles =
            new Dictionary<CcButtonStyle, CcButtonStyleContainer>
            {
                {CcButtonStyle.Blue, Make("#1A73E8", "White")},
                {CcButtonStyle.Red, Make("#E53935", "White")},
                {CcButtonStyle.White, Make("White", "#292E33", "#C8CDD2")},
                {CcButtonStyle.Orange, Make("#F57C00", "White")},
                {CcButtonStyle.OrangeBold, Make("#F57C00", "White", bold: true)},
                {CcButtonStyle.WhiteNoBorder, Make("Transparent", "#292E33")},
                {CcButtonStyle.WhiteBottomBorder, Make("Transparent", "#292E33", "#1A73E8", border: new Thickness(0, 0, 0, 2))},
                {CcButtonStyle.Gray, Make("#E8EAED", "#292E33")},
                {CcButtonStyle.GrayBold, Make("#E8EAED", "#292E33", bold: true)},
                {CcButtonStyle.DarkGrayBold, Make("#5F6368", "White", bold: true)},
            };

        private CcButtonStyle _buttonStyle;
        private CcButtonState _state = CcButtonState.MouseExited;

        public CcButton()
        {
            // Must come first: SetState, reached through the ButtonStyle setter, sets styles on
            // ButtonBorder and ButtonText, which exist only after this call.
            InitializeComponent();
            ButtonStyle = CcButtonStyle.Blue;

            MouseEnter += (s, e) => SetState(CcButtonState.MouseOver);
            MouseLeave += (s, e) => SetState(CcButtonState.MouseExited);
            // Preview events fire before child elements can handle the press, so the state changes
            // wherever on the button it happens. Releasing goes back to MouseOver because the
            // pointer is still on the button.
            PreviewMouseLeftButtonDown += (s, e) => SetState(CcButtonState.MouseDown);
            PreviewMouseLeftButtonUp += (s, e) => SetState(CcButtonState.MouseOver);
            // Re-enabling returns to MouseExited even when the pointer is over the button; the
            // next MouseEnter corrects it.
            IsEnabledChanged += (s, e) => SetState(IsEnabled ? CcButtonState.MouseExited : CcButtonState.Disabled);
        }

        public string Text
        {
            get => ButtonText.Text;
            set => ButtonText.Text = value;
        }

        public Thickness TextMargin
        {
            get => ButtonText.Margin;
            set => ButtonText.Margin = value;
        }

        public bool ShowBusy
        {
            get => BusySpinner.Visibility == Visibility.Visible;
            set => BusySpinner.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public CcButtonStyle ButtonStyle
        {
            get => _buttonStyle;
            set
            {
                _buttonStyle = value;
                // Reapplies the stored state so the new style shows at once, without waiting for
                // the next mouse event.
                SetState(_state);
            }
        }

        private void SetState(CcButtonState state)
        {
            // A disabled button always shows Disabled, whatever the event asked for, and the
            // requested state is not kept.
            _state = IsEnabled ? state : CcButtonState.Disabled;
            var container = Styles[_buttonStyle];
            ButtonBorder.Style = container.GetBackgroundStyleFor(_state);
            ButtonText.Style = container.GetTextStyleFor(_state);
        }

        /// <summary>
        /// One look per style: the pointer over and down states fade the background a little,
        /// disabled fades it more; the text keeps its style in every state.
        /// </summary>
        private static CcButtonStyleContainer Make(string back, string fore, string line = null, bool bold = false, Thickness? border = null)
        {
            var background = new Style(typeof(Border));
            background.Setters.Add(new Setter(Border.BackgroundProperty, ToBrush(back)));
            // With no separate line colour, the border takes the background colour and doesn't
            // stand out. WhiteBottomBorder instead draws a 2-pixel line in #1A73E8 along the
            // bottom only, over a transparent background.
            background.Setters.Add(new Setter(Border.BorderBrushProperty, ToBrush(line ?? back)));
            background.Setters.Add(new Setter(Border.BorderThicknessProperty, border ?? new Thickness(1)));

            var text = new Style(typeof(TextBlock));
            text.Setters.Add(new Setter(TextBlock.ForegroundProperty, ToBrush(fore)));
            text.Setters.Add(new Setter(TextBlock.FontWeightProperty, bold ? FontWeights.Bold : FontWeights.Normal));

            return new CcButtonStyleContainer
            {
                BackGround = background,
                BackGroundOver = Faded(background, 0.85),
                BackGroundDown = Faded(background, 0.7),
                BackGroundDisabled = Faded(background, 0.4),
                Text = text,
                TextOver = text,
                TextDown = text,
                TextDisabled = text
            };
        }

        private static Style Faded(Style basedOn, double opacity)
        {
            // BasedOn keeps every base setter and adds only Opacity on the border element: 0.85
            // over, 0.7 pressed, 0.4 disabled.
            var style = new Style(typeof(Border), basedOn);
            style.Setters.Add(new Setter(OpacityProperty, opacity));
            return style;
        }

        private static Brush ToBrush(string color) => (Brush)new BrushConverter().ConvertFromString(color);
    }
}

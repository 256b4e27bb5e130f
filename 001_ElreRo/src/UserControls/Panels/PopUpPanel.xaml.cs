using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Windows;

namespace ElreRo.UserControls.Panels
{
    /// <summary>
    /// Interaction logic for PopUpPanel.xaml. Shows a PopUpModel; each button hides the pop-up
    /// and then runs its action. CloseAction runs once when the pop-up is hidden by any route
    /// (a button, the close button, Escape, another pop-up), so what it undoes stays undone.
    /// </summary>
    public partial class PopUpPanel : UserControl
    {
        private readonly PopUpModel _model;

        public PopUpPanel(PopUpModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
            Height = model.Height ?? 220;
            // A warning shows its title in red.
            TitleText.Style = (Style)FindResource(model.Status == NotificationStatus.Warning ? "Text24SemiBoldRed" : "Text24SemiBold");
            Button1.Text = model.Button1Title;
            Button1.ButtonStyle = model.Button1Style;
            Button2.Text = model.Button2Title;
            Button2.ButtonStyle = model.Button2Style;
            IsVisibleChanged += (s, e) =>
            {
                if (!IsVisible)
                {
                    var closeAction = _model.CloseAction;
                    _model.CloseAction = null;
                    closeAction?.Invoke();
                }
            };
        }

        private void Button1_MouseUp(object sender, MouseButtonEventArgs e) => Hide(_model.Button1Action);

        private void Button2_MouseUp(object sender, MouseButtonEventArgs e) => Hide(_model.Button2Action);

        private void Close_MouseUp(object sender, MouseButtonEventArgs e) => Hide(null);

        /// <summary>
        /// The action runs once the pop-up has faded out, so a pop-up it opens is not hidden too.
        /// </summary>
        private static void Hide(Action action) => MainWindow.Instance()?.HidePopUpPanel(action);
    }
}

/*
 * Describes a notification popup as bindable properties: a title, descriptions, up to two buttons
 * with actions and styles, and a close button. Setting Status or any title also rewrites the
 * matching visibility and style properties, so the order in which a caller sets Status and the
 * button titles decides what is finally shown.
 */
using System.Windows;
using ElreRo.Common.Enums;

namespace ElreRo.Common.Entities {
    public class PopUpModel : PropertyChangedNotification
    {
        public NotificationStatus Status
        {
            get => GetValue(() => Status);
            set
            {
                SetValue(() => Status, value);
                // None, Success and Warning share one layout: close hidden, first button White,
                // second Blue. None of them touches Button2Visibility, so moving from TrialExpired
                // or PremiumFeature to Success leaves the second button collapsed until
                // Button2Title is set again. Any other Status value changes only Status.
                switch (value)
                {
                    case NotificationStatus.None: {
                            CloseBtnVisibility = Visibility.Collapsed;
                            Button1Style = CcButtonStyle.White;
                            Button2Style = CcButtonStyle.Blue;
                            break;
                        }
                    case NotificationStatus.Success:
                        {
                            CloseBtnVisibility = Visibility.Collapsed;
                            Button1Style = CcButtonStyle.White;
                            Button2Style = CcButtonStyle.Blue;
                            break;
                        }
                    case NotificationStatus.Warning:
                        {
                            CloseBtnVisibility = Visibility.Collapsed;
                            Button1Style = CcButtonStyle.White;
                            Button2Style = CcButtonStyle.Blue;
                            break;
                        }
                    // Shows the close button, styles the first button Orange and collapses the
                    // second, leaving Button2Style unchanged; setting a non-empty Button2Title
                    // afterwards makes the second button visible again.
                    case NotificationStatus.TrialExpired:
                    case NotificationStatus.PremiumFeature:
                        {
                            CloseBtnVisibility = Visibility.Visible;
                            Button1Style = CcButtonStyle.Orange;
                            Button2Visibility = Visibility.Collapsed;
                            break;
                        }
                }
            }
        }

        public string Title
        {
            get => GetValue(() => Title);
            set => SetValue(() => Title, value);
        }

        public string Description
        {
            get => GetValue(() => Description);
            set => SetValue(() => Description, value);
        }

        public string BoldDescription
        {
            get => GetValue(() => BoldDescription);
            set
            {
                SetValue(() => BoldDescription, value);
                // Null and an empty string both collapse the bold line; any other text shows it.
                BoldDescriptionVisibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string Button1Title
        {
            get => GetValue(() => Button1Title);
            // Same rule for the first button, so a popup with no first-button text shows no first
            // button.
            set { SetValue(() => Button1Title, value); Button1Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public string Button2Title
        {
            get => GetValue(() => Button2Title);
            set
            {
                SetValue(() => Button2Title, value);
                Button2Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility CloseBtnVisibility
        {
            get => GetValue(() => CloseBtnVisibility);
            set => SetValue(() => CloseBtnVisibility, value);
        }

        /// <summary>
        /// Until a title is assigned this reads default(Visibility), which is Visible, because
        /// unset values come back as default(T).
        /// </summary>
        public Visibility Button1Visibility
        {
            get => GetValue(() => Button1Visibility);
            set => SetValue(() => Button1Visibility, value);
        }

        public Visibility Button2Visibility
        {
            get => GetValue(() => Button2Visibility);
            set => SetValue(() => Button2Visibility, value);
        }

        public Visibility BoldDescriptionVisibility
        {
            get => GetValue(() => BoldDescriptionVisibility);
            set => SetValue(() => BoldDescriptionVisibility, value);

        }
        /// <summary>
        /// The three callbacks are plain auto-properties outside the value dictionary, so assigning
        /// them raises no PropertyChanged and they take no part in ToDictionary, GetHashCode or
        /// GetString.
        /// </summary>
        public System.Action Button1Action { get; set; }
        public System.Action Button2Action { get; set; }
        public System.Action CloseAction { get; set; }

        public CcButtonStyle Button1Style
        {
            get => GetValue(() => Button1Style);
            set => SetValue(() => Button1Style, value);
        }
        public CcButtonStyle Button2Style
        {
            get => GetValue(() => Button2Style);
            set => SetValue(() => Button2Style, value);
        }

        /// <summary>
        /// Also a plain auto-property, so changing it after binding raises no PropertyChanged.
        /// </summary>
        public int? Height{ get; set; }

    }

}

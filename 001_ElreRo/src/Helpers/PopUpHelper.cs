/*
 * Builds ready-made PopUpModel instances: two upgrade prompts, error and success messages with
 * only a close button, and a low-disk-space notice whose close button starts stopping through the
 * main window. Each call returns a new model, so changing one does not affect later pop-ups.
 */
using System.Windows;
using ElreRo.Common;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Language;
using ElreRo.Windows;

namespace ElreRo.Helpers
{
  static class PopUpHelper
  {
    public static PopUpModel GetPremiumPopup()
    {
      // The upgrade button calls through MainWindow.Instance()?., so it does nothing when no main
      // window instance exists.
      return new PopUpModel()
      {
        Status = NotificationStatus.Warning,
        Title = Resources.ScanOptionNotAvailable,
        Description = Resources.ScanOptionNotAvailableDescription,
        Button1Title = Resources.UpgradeToPremium,
        Button1Action = () => MainWindow.Instance()?.ShowUpgrateTopremiumScreen(null),
        Height = 265,
      };
    }

    /// <summary>
    /// This is the same as GetPremiumPopup except for the title.
    /// </summary>
    public static PopUpModel GetPremiumPopup4Feature()
    {
      return new PopUpModel()
      {
        Status = NotificationStatus.Warning,
        Title = Resources.FeatureNotAvailable,
        Description = Resources.ScanOptionNotAvailableDescription,
        Button1Title = Resources.UpgradeToPremium,
        Button1Action = () => MainWindow.Instance()?.ShowUpgrateTopremiumScreen(null),
        Height = 265,
      };
    }

    public static PopUpModel GetWarningPopUp(string title, string desctiption)
    {
      // Button 1 is collapsed and only button 2 shows, labelled Close. No Button2Action or Height
      // is set here, so those keep the model's defaults.
      return new PopUpModel()
      {
        Title = title,
        Status = NotificationStatus.Error,
        Description = desctiption,
        Button1Visibility = Visibility.Collapsed,
        Button2Title = Resources.Close,
        Button2Visibility = Visibility.Visible
      };
    }


    /// <summary>
    /// This differs from GetWarningPopUp only in its Success status.
    /// </summary>
    public static PopUpModel GetSuccessPopUp(string title, string desctiption)
    {
      return new PopUpModel()
      {
        Title = title,
        Status = NotificationStatus.Success,
        Description = desctiption,
        Button1Visibility = Visibility.Collapsed,
        Button2Title = Resources.Close,
        Button2Visibility = Visibility.Visible
      };
    }

    public static PopUpModel GetNeedMoreDiskSpacePopUp()
    {
      return new PopUpModel()
      {
        Status = NotificationStatus.Error,
        Description = Resources.ThereIsNotEnoughSpaceAvailable,
        Button1Visibility = Visibility.Collapsed,
        Button2Title = Resources.Close,
        Button2Action = () => {
          // These calls use MainWindow.Instance() without a null check, so a main window must
          // exist when the button is pressed.
          MainWindow.Instance().NavigationBtn.Text = Resources.CombloCleanerIsClosing;
          MainWindow.Instance().Controller.Stopping = true;
          MainWindow.Instance().Stop(Resources.Stopping);
          MainWindow.Instance().Controller.Restarting = false;
        },
        Height = 265,
      };
    }

  }
}

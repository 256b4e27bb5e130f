using ElreRo.Common.Entities;
using ElreRo.Language;

namespace ElreRo.Extensions
{
  public static class ResponseCodesExtension
  {
    public static string GetErrorTitle(this ResponseCodes responseCode)
    {
      switch (responseCode)
      {
        // These codes have no title, so callers get an empty string.
        case ResponseCodes.NotFound:
        case ResponseCodes.NoValidLicense:
        case ResponseCodes.NotSpecified:
          return string.Empty;
        // LicenseExpired is the trial case. Commercial expiry has its own code and title.
        case ResponseCodes.LicenseExpired:
          return Resources.TrialLicenseExpired;
        case ResponseCodes.CommercialLicenseExpired:
          return Resources.LicenseExpired;
        case ResponseCodes.NeedsOnlineCheck:
          return Resources.NeedsOnlineCheck;
        case ResponseCodes.MaxUsageReached:
          return Resources.NumberOfActivationsExceeded;
        case ResponseCodes.KeyDisabled:
          return Resources.ActivationKeyDisabled;
        case ResponseCodes.KeyNotFound:
          return Resources.ActivationKeyNotFound;
        case ResponseCodes.DeviceDisabled:
          return Resources.ActivationDisabledOnDevice;
        // Error and any unlisted code fall back to the undefined-error title.
        case ResponseCodes.Error:
        default:
          return Resources.UndefinedError;
      }
    }

  }
}

/*
 * Maps a licensing response code to the localized title shown for it, with an empty string for the
 * active license states.
 */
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
        // The three active states are not error states, so they yield an empty string rather than
        // a title.
        case ResponseCodes.FreeActive:
        case ResponseCodes.FullActive:
        case ResponseCodes.TrialActive:
          return string.Empty;
        // TrialExpired is the trial case. Full expiry has its own code and title.
        case ResponseCodes.TrialExpired:
          return Resources.TrialLicenseExpired;
        case ResponseCodes.FullExpired:
          return Resources.LicenseExpired;
        // From here on, each code maps to the resource of the same name, so NeedsOnlineCheck gives
        // Resources.NeedsOnlineCheck.
        case ResponseCodes.NeedsOnlineCheck:
          return Resources.NeedsOnlineCheck;
        case ResponseCodes.NumberOfActivationsExceeded:
          return Resources.NumberOfActivationsExceeded;
        case ResponseCodes.ActivationKeyDisabled:
          return Resources.ActivationKeyDisabled;
        case ResponseCodes.ActivationKeyNotFound:
          return Resources.ActivationKeyNotFound;
        case ResponseCodes.ActivationDisabledOnDevice:
          return Resources.ActivationDisabledOnDevice;
        // OtherError and any unlisted code fall back to the undefined-error title.
        case ResponseCodes.OtherError:
        default:
          return Resources.UndefinedError;
      }
    }

  }
}

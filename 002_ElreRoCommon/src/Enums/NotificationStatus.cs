/*
 * Lists the kinds of notification shown to the user, from success and warnings to blocks.
 */
namespace ElreRo.Common.Enums
{
    public enum NotificationStatus
    {
        None,
        Success,
        Warning,
        PremiumFeature,
        WebBlocked,
        ArwBlocked,
        RealTimeBlocked,
        UpdateAvailable,
        Exit,
        TrialExpired,
        Error,
        Info,
    }
}

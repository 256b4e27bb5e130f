/*
 * Lists the usage events that can be tracked, such as launches and scan starts, finishes and
 * cancels.
 */
namespace ElreRo.Common

{
    public enum TrackEvent
    {
        FirstLaunch,
        Launch,
        BigFilesStart,
        BigFilesFinished,
        BigFilesCancel,
        DuplicatesStart,
        DuplicatesFinished,
        DuplicatesCancel,
        UnlockFullScan,
        UnlockCustomScan,
        BuyButtonClicked,
        OnDemandStart,
        OnDemandCancel,
        OnDemandFinish,
    }
}

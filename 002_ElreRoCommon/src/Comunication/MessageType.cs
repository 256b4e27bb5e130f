/*
 * Lists the kinds of message passed between stations, grouped as general events, requests and
 * progress, and messages for specific recipients. Apart from Empty at -1 and Error at 0, the
 * values follow member order, so inserting a member shifts the number of every later one.
 */
namespace ElreRo.Common.Comunication
{
    public enum MessageType
    {
        /* General service events */
        Empty = -1,
        /// <summary>
        /// Values count up from here: Info is 1, Warning 2 and Debug 3.
        /// </summary>
        Error = 0,
        Info,
        Warning,
        Debug,
        Infection,
        EngineInfo,

        /* Helper or universal messages to stations or from stations */
        StartRequest,
        StopRequest,
        StopUpdate,
        StartUpdate,
        Progress,

        /* Specific recipients */
        QuarantineRestore,
        QuarantineDelete,
        WhiteListAdd,
        WhiteListRemove,
        QuarantineExtract,
        HistoryGet,
        RestartEngines,
        Settings,
        UpdateAvailable,
        UpdateNotAvailable,
        ArwBlocked,
        Restart,
        STOPALL,
        Started,
        OnDemandResults,
        QuarantineAdd,
        RemoveRequest,
        RemoveResponse,
        ServiceStoped,
        ServiceStarted,
        UpdateFinished,
        InstallingUpdates,
        InternetConnectionLost,
        RESTART_PC,
        QuickScanData,
        UiStoping,
        PushHistory
    }
}

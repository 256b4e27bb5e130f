/*
 * Lists the stations that exchange messages and the states a station can report.
 */
namespace ElreRo.Common.Comunication
{
    public enum Station
    {
        RealTime,
        OnDemand,
        Update,
        Gui,
        RootKit,
        Quarantine,
        WhiteList,
        BigFilesFinder,
        DuplicateFinder,
        RemovableDisk,
        Database,
        Web,
        Hub,
        AppUpdate,
        Browsers,
    }

    /// <summary>
    /// Includes states for waiting for and receiving an envelope as well as plain lifecycle states.
    /// </summary>
    public enum StationStatus
    {
        Stoped,
        Starting,
        Started,
        Stoppping,
        Maintain,
        Paused,
        Finishing,
        EnvelopeReceived,
        WaitingForEnvelope,
    }
}

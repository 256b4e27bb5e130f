namespace ElreRo.Enums
{
    /// <summary>
    /// What the on-demand screen shows. Unknown, the default, lasts until the first engine info
    /// arrives.
    /// </summary>
    public enum OnDemandScreenStatus
    {
        Unknown,
        Ready,
        Updating,
        Scaning,
        ResultsReady,
        InternetLost
    }
}

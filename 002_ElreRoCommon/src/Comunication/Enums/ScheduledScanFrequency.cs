/*
 * Lists how often a scheduled scan runs, from never to bimonthly.
 */
namespace ElreRo.Common.Comunication.Enums
{
    public enum ScheduledScanFrequency
    {
        Never,
        Once,
        Daily,
        Weekly,
        Monthly,
        BiMonthyl,
    }
}

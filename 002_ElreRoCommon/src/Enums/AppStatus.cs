/*
 * Lists the licence tiers: free, trial and premium.
 */
namespace ElreRo.Common.Enums
{
    public enum AppStatus
    {
        Free = 0,
        Trial = 1,
        Premium = 2,
    }
}

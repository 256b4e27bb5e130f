/*
 * Lists threat categories, with separate high values for ads and extensions.
 */
namespace ElreRo.Common.Enums
{
    public enum ThreatType
    {
        Malware,
        Spyware,
        Adware,
        Spam,
        Rootkit,
        Dialer,
        PUP,
        Archbomb,
        SpamAds = 999,
        Extension = 998,
        Unknown = -1,
    }
}

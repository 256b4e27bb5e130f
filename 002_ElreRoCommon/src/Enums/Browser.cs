/*
 * Lists the supported browsers, with None as zero.
 */
namespace ElreRo.Common.Enums
{
    public enum Browser
    {
        None = 0,
        Chrome = 1,
        Edge = 2,
        Firefox = 3,
    }
}

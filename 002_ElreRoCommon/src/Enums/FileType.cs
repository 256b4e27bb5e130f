/*
 * Lists the broad media kinds a file can be sorted into.
 */
namespace ElreRo.Common.Enums
{
    public enum FileType
    {
        Image,
        Movie,
        Audio,
        Other
    }
}

/*
 * Lists whether a removable disk was inserted or removed, or neither.
 */
namespace ElreRo.Common.Comunication.Enums
{
    public enum RemovableDiskAction
    {
        Inserted,
        Removed,
        None
    }
}

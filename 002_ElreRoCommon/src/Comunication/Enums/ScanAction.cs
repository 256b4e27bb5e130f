/*
 * Lists scan actions, numbered from 1 with no zero member.
 */
namespace ElreRo.Common.Comunication.Enums
{
    public enum ScanAction
    {
        Auto = 1,
        Quarantine = 2,
        Delete = 3
    }
}

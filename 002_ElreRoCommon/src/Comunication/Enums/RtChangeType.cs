/*
 * Lists the ways a real-time setting change is applied.
 */
namespace ElreRo.Common.Comunication.Enums
{
    public enum RtChangeType
    {
        NoChange,
        Simple,
        Restart,
        Pause
    }
}

/*
 * Lists whether a web setting change needs a restart.
 */
namespace ElreRo.Common.Comunication.Enums
{
    public enum WebChangeType
    {
        NoChange,
        Restart       
    }
}

/*
 * Lists update modes and the scope of an update.
 */
namespace ElreRo.Common.Comunication.Enums
{
    public enum UpdateType
    {
        NotDefined,
        Auto,
        AskWhenAvailable,
        Manual,
        Full,
        AntiMalware,
        EnginesOnly,
    }
}

/*
 * Lists the outcome of checking an item, with Unknown at -1.
 */
namespace ElreRo.Common.Enums
{
    public enum StatusType
    {
        Failed = 0,
        Clean,
        Disinfected,
        Infected,
        Suspicous,
        Deleted,
        Moved,
        Hidden,
        UpdateFailed,
        DeletedReboot,
        PasswordProtected,
        MovedReboot,
        /// <summary>
        /// Numbering jumps from 11 to 20 here, so Ignored is 21 and Quarantined 22.
        /// </summary>
        Issue = 20,
        Ignored = 21,
        Quarantined,

        Unknown = -1
    }
}

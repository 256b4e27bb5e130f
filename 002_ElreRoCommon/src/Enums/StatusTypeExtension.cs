/*
 * Converts integer codes to item statuses, flags the statuses that wait for a reboot, and maps
 * each status to a localised label.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Common.Enums
{
      public static class StatusTypeExtension
    {
        /// <summary>
        /// Deleted and moved items that need a reboot count as reboot types.
        /// </summary>
        private static List<StatusType> _rebootTypes = new List<StatusType>()
            {StatusType.DeletedReboot, StatusType.MovedReboot };
        public static bool IsRebootType(this StatusType statusType) => _rebootTypes.Contains(statusType);

        /// <summary>
        /// Accepts 0 through the value of MovedReboot; for example -1 or any value past MovedReboot
        /// becomes Unknown.
        /// </summary>
        public static StatusType ToStatusType(this int intType) => intType >= 0 && intType <= (int)StatusType.MovedReboot ? (StatusType)intType : StatusType.Unknown;

         public static string Translate(this StatusType sType)
        {
            // DeletedReboot and MovedReboot share the reboot-required label, Moved and Quarantined
            // share the quarantined label, and a status without a case falls to Unknown.
            switch (sType)
            {
                case StatusType.Failed: return Language.Resources.Failed;
                case StatusType.Clean: return Language.Resources.Cleaned;
                case StatusType.Disinfected: return Language.Resources.Disinfected;
                case StatusType.Infected: return Language.Resources.Infected;
                case StatusType.Suspicous: return Language.Resources.Suspicous;
                case StatusType.Deleted: return Language.Resources.Deleted;
                case StatusType.Moved: return Language.Resources.Quarantined;
                case StatusType.Hidden: return Language.Resources.Hidden;
                case StatusType.UpdateFailed: return Language.Resources.UpdateFailed;
                case StatusType.DeletedReboot: return Language.Resources.RebootRequired;
                case StatusType.PasswordProtected: return Language.Resources.PasswordProtected;
                case StatusType.MovedReboot: return Language.Resources.RebootRequired;
                case StatusType.Issue: return Language.Resources.Issue;
                case StatusType.Ignored: return Language.Resources.Ignored;
                case StatusType.Quarantined: return Language.Resources.Quarantined;
                case StatusType.Unknown: return Language.Resources.Unknown;
                default: return Language.Resources.Unknown;
            }
        }
    }
}

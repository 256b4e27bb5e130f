/*
 * Converts integer codes to quarantine statuses and marks which statuses count as success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Common.Enums
{
    public static class QuarStatusExtension
    {
        /// <summary>
        /// Success means no error or success that needs a reboot.
        /// </summary>
        private static List<QuarStatus> _sucessStatuses = new List<QuarStatus>()
            {QuarStatus.QUAR_ERROR_NONE, QuarStatus.QUAR_ERROR_REBOOT};
        /// <summary>
        /// A plain enum cast does not check membership, so integers without a named member pass
        /// through unchanged.
        /// </summary>
        public static QuarStatus ToQuarStatus(this int intType) => TryCatch.Exec(() => (QuarStatus)intType, (Exception ex) => QuarStatus.QUAR_ERROR_INSUFFICIENT_PRIVILEGES);
        public static bool IsSucessType(this QuarStatus quarStatus) => _sucessStatuses.Contains(quarStatus);
    }
}

/*
 * Lists quarantine result codes, where 0 means no error and every other value is an error.
 */
namespace ElreRo.Common.Enums
{
    public enum QuarStatus
    {
        QUAR_ERROR_NONE = 0,
        QUAR_ERROR_NOT_ENOUGH_SPACE = 1,
        QUAR_ERROR_IO = 2,
        QUAR_ERROR_ALREADY_EXISTS = 3,
        QUAR_ERROR_CANNOT_DELETE = 4,
        QUAR_ERROR_NO_SYSTEM_RESOURCES = 5,
        QUAR_ERROR_NO_MORE_FILES = 6,
        QUAR_ERROR_NOT_FOUND = 7,
        QUAR_ERROR_INSUFFICIENT_BUFFER = 8,
        QUAR_ERROR_REBOOT = 9,
        QUAR_ERROR_INVALID_PARAMETER = 10,
        QUAR_ERROR_INVALID_REG_KEY = 11,
        QUAR_ERROR_FOLDER_NOT_SET = 12,
        QUAR_ERROR_ACCESS_DENIED = 13,
        QUAR_ERROR_WINDOWS_EFS = 14,
        QUAR_ERROR_IS_NOT_BUFFER = 15,
        /// <summary>
        /// No member has a value from 16 to 19; numbering resumes at 20.
        /// </summary>
        QUAR_ERROR_MAX_STORAGE_SIZE_EXCEEDED = 20,
        QUAR_ERROR_INSUFFICIENT_PRIVILEGES = 21 
    }


}

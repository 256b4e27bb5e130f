/*
 * Log levels spaced apart, so a higher value means more severe.
 */
namespace ElreRo.Common
{
    public enum LogType
    {
        Debug = 0,
        Warning = 10,
        Error = 100,
    }
}

/*
 * Disk and file checks for the data folder and for locked files. The free-space check looks at the
 * drive holding BasePath. WhoIsLocking asks the Windows Restart Manager, through the P/Invoke
 * declarations and structs here, which processes have a file open, and maps their ids to Process
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ElreRo.Common.Helpers
{
    public static class FileUtil
    {
        /// <summary>
        /// The data folder's drive needs this much free space for definitions and quarantine.
        /// </summary>
        private const long MinimalFreeSpace = 500L * 1024 * 1024;

        /// <summary>
        /// The drive is the root of the full BasePath, for example "C:\" for a folder on C. Any
        /// failure counts as enough space, so a check that can't run never blocks.
        /// </summary>
        public static bool IsEnoughtDiskSpace() => TryCatch.Exec(() =>
            new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Constants.BasePath))).AvailableFreeSpace >= MinimalFreeSpace,
            ex => true);

        /// <summary>
        /// These layouts mirror the native Restart Manager structures field for field; the two name
        /// fields are inline arrays of 256 and 64 characters, not pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string strAppName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string strServiceShortName;
            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;
            [MarshalAs(UnmanagedType.Bool)] public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);

        /// <summary>
        /// The processes holding the file open, asked of the Windows Restart Manager; an empty list
        /// where it can't tell.
        /// </summary>
        public static List<Process> WhoIsLocking(string path) => TryCatch.Exec(() =>
        {
            // A fresh GUID as the session key keeps concurrent calls from sharing a session. A
            // non-zero result means no session was opened, so there is nothing to end.
            if (RmStartSession(out var session, 0, Guid.NewGuid().ToString()) != 0)
            {
                return new List<Process>();
            }
            try
            {
                uint needed, count = 0, reasons = 0;
                RmRegisterResources(session, 1, new[] { path }, 0, null, 0, null);
                // The first call, with no array, only learns how many entries are needed; its
                // return code is not checked.
                RmGetList(session, out needed, ref count, null, ref reasons);
                var infos = new RM_PROCESS_INFO[needed];
                count = needed;
                // If more processes appear between the two calls, the second call fails and the
                // result is empty. Otherwise count now holds the number of entries actually
                // filled.
                if (needed == 0 || RmGetList(session, out needed, ref count, infos, ref reasons) != 0)
                {
                    return new List<Process>();
                }
                return infos.Take((int)count)
                    .Select(i => TryCatch.Exec(() => Process.GetProcessById(i.Process.dwProcessId), ex => null))
                    .Where(p => p != null).ToList();
            }
            finally
            {
                // Ends the session on every path once it has started, including the early empty
                // return.
                RmEndSession(session);
            }
        }, ex => new List<Process>());
    }
}

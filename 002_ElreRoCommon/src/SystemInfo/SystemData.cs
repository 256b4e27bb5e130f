/*
 * Derives a per-machine identifier and reads the application version. GetHardwareId builds the ID
 * once under a lock from the motherboard serial, the CPU ID, the OS serial and the Windows
 * MachineGuid. It hashes the joined values and caches the result for the life of the process. File
 * helpers store an ID encrypted with a key string built by Ggg.
 */
using ElreRo.Common.Encryptors;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;

namespace ElreRo.Common.SystemInfo
{
    public static class SystemData
    {
        /// <summary>
        /// An empty value means the ID has not been computed yet.
        /// </summary>
        static string _hId = string.Empty;
        /// <summary>
        /// This is a relative path, so it resolves against the process's current working directory.
        /// </summary>
        static string _hIdFile = "info.ccdb";
        static object hidLock = new object();

        public static string GetHardwareId()
        {
            // The lock makes concurrent first callers compute the ID only once.
            lock (hidLock)
            {
                if (string.IsNullOrEmpty(_hId))
                {
                    GenHId();
                }

                return _hId;
            }
        }

        private static void GenHId()
        {
            // Each source has its own try, so a failing query drops only its own part instead of
            // the whole ID.
            var list = new List<string>();

            try
            {
                list.Add(GetMotherBoardId());
            }
            catch { }
            try
            {
                list.Add(GetCpuId());
            }
            catch { }
            try
            {
                list.Add(GetOsProductid());
            }
            catch { }
            try
            {
                // Registry.GetValue returns "empty" when the value is missing and null when the
                // key is missing; Format turns null into "".
                var machineGuid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", "empty");
                list.Add(String.Format("{0}", machineGuid));
            }
            catch { }

            // The parts are joined with "_", for example "A_B_C_D". If a source fails, the joined
            // string changes and so does the hash, so the ID stays the same only while the same
            // sources succeed.
            var id = EncryptorHelper.Get256Hash(string.Join("_", list));

            _hId = "win_" + id;
        }

        /// <summary>
        /// Builds the same 50-character string on every call from its loop arithmetic; the two
        /// while loops keep each character code between 48 and 126.
        /// </summary>
        private static string Ggg()
        {
            var sb = new StringBuilder();

            int len = 51;
            for (int i = 1; i < len; i++)
            {
                var z = i + (len - i) % (34) + (i * 3);
                while (z > 126)
                    z -= 100 + i;
                while (z < 48)
                    z += 48;

                sb.Append((char)z);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A missing file gives an empty string; an existing file is decrypted with the Ggg key.
        /// </summary>
        private static string ReadHidFromFile()
        {
            if (File.Exists(_hIdFile))
            {
                var txt = File.ReadAllText(_hIdFile);

                return EncryptorHelper.Decrypt(File.ReadAllText(_hIdFile), Ggg());
            }

            return string.Empty;
        }

        private static void SaveToFile(string hid)
        {
            // Overwrites any existing file.
            File.WriteAllText(_hIdFile, EncryptorHelper.Encrypt(hid, Ggg()));
        }

        private static string GetMotherBoardId()
        {
            // Only the first Win32_BaseBoard instance's SerialNumber is used; with no instances
            // the result is empty.
            var moSearcher = new ManagementObjectSearcher("Select * From Win32_BaseBoard");

            foreach (ManagementObject wmi in moSearcher.Get())
            {
                var result = String.Format("{0}", wmi["SerialNumber"]);
                return result;
            }

            return string.Empty;
        }

        private static string GetCpuId()
        {
            var mcProcessor = new ManagementClass("win32_processor");
            foreach (ManagementObject mo in mcProcessor.GetInstances())
            {
                return String.Format("{0}", mo.Properties["processorID"].Value);
            }

            return string.Empty;
        }

        private static string GetOsProductid()
        {
            // "@" addresses the singleton Win32_OperatingSystem instance.
            ManagementObject managementObject = new ManagementObject("Win32_OperatingSystem=@");

            return (string)managementObject["SerialNumber"];
        }

        public static string GetAppVersion(int? versionNumbers = null)
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            if (versionNumbers != null)
            {
                return String.Join(".", fvi.ProductVersion.Split('.').Take(versionNumbers.Value));
            }

            return fvi.ProductVersion;
        }

        public static int GetIntAppVersion(int? versionNumbers = null)
        {
            // Removes the dots, so "1.2.3" becomes 123. int.Parse throws if the version holds
            // non-digit characters or is too large for an int.
            return int.Parse(GetAppVersion(versionNumbers).Replace(".", ""));
        }
    }
}

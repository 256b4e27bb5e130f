/*
 * Holds a contact-form message together with diagnostic details about the app and the machine that
 * go along with it. Every property is read and written through the base class's GetValue and
 * SetValue. Email and Message carry validation attributes whose error texts come from
 * Language.Resources. The constructor fills Version at once and starts a background thread that
 * fills WindowsVersion later, so that value may still be unset just after construction. Clear
 * resets only the message content and keeps Email and the diagnostics for the next message.
 */
using ElreRo.Common.SystemInfo;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Threading;

namespace ElreRo.Common.Entities
{
    public class WriteUsMessageModel : PropertyChangedNotification
    {
        /// <summary>
        /// Required rejects an empty string by default, so the empty Email set by the constructor
        /// fails validation until one is entered.
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(Language.Resources), ErrorMessageResourceName = "EmailAddressIsRequired")]
        [EmailAddress(ErrorMessageResourceType = typeof(Language.Resources), ErrorMessageResourceName = "EmailAddressIsInvalid")]
        public string Email
        {
            get { return GetValue<string>(() => Email); }
            set { SetValue(() => Email, value); }
        }

        [Required(ErrorMessageResourceType = typeof(Language.Resources), ErrorMessageResourceName = "MessageIsRequired")]
        public string Message
        {
            get { return GetValue<string>(() => Message); }
            set { SetValue(() => Message, value); }
        }
        public string Name
        {
            get { return GetValue<string>(() => Name); }
            set { SetValue(() => Name, value); }
        }

        public string Subject
        {
            get { return GetValue<string>(() => Subject); }
            set { SetValue(() => Subject, value); }
        }

        /// <summary>
        /// Both the constructor and Clear replace this with a new empty list rather than emptying
        /// the old one, so a list obtained earlier keeps its items.
        /// </summary>
        public List<string> Attachments
        {
            get { return GetValue<List<string>>(() => Attachments); }
            set { SetValue(() => Attachments, value); }
        }

        public string Version
        {
            get { return GetValue<string>(() => Version); }
            set { SetValue(() => Version, value); }
        }
        public string AppStatus
        {
            get { return GetValue<string>(() => AppStatus); }
            set { SetValue(() => AppStatus, value); }
        }

        public string WindowsVersion
        {
            get { return GetValue<string>(() => WindowsVersion); }
            set { SetValue(() => WindowsVersion, value); }
        }

        /// <summary>
        /// These statistics are kept as strings, so whoever sets them does any formatting; the
        /// constructor leaves them unset.
        /// </summary>
        public string LastVirusScan
        {
            get { return GetValue<string>(() => LastVirusScan); }
            set { SetValue(() => LastVirusScan, value); }
        }

        public string VirusDefinitionsDate
        {
            get { return GetValue<string>(() => VirusDefinitionsDate); }
            set { SetValue(() => VirusDefinitionsDate, value); }
        }

        public string DuplicatesDeleted
        {
            get { return GetValue<string>(() => DuplicatesDeleted); }
            set { SetValue(() => DuplicatesDeleted, value); }
        }
        public string BigFilesDeleted
        {
            get { return GetValue<string>(() => BigFilesDeleted); }
            set { SetValue(() => BigFilesDeleted, value); }
        }

        public string TotalDeleted
        {
            get { return GetValue<string>(() => TotalDeleted); }
            set { SetValue(() => TotalDeleted, value); }
        }
        public string TotalThreatsFound
        {
            get { return GetValue<string>(() => TotalThreatsFound); }
            set { SetValue(() => TotalThreatsFound, value); }
        }
        /// <summary>
        /// Nothing is stored here: each read calls SystemData.GetHardwareId again, and there is no
        /// setter.
        /// </summary>
        public string Hid
        {
            get { return SystemData.GetHardwareId(); }
        }

        public WriteUsMessageModel()
        {

            Version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            // The thread is marked as background, so it does not keep the process alive if it is
            // still running at exit.
            new Thread(() =>
            {
                var computerInfo = new Microsoft.VisualBasic.Devices.ComputerInfo();
                try
                {
                    WindowsVersion = computerInfo.OSFullName ?? "";
                }
                catch { }
                try
                {
                    // If OSFullName threw, WindowsVersion is still null here, giving a value such
                    // as " 10.0.1" with a leading space; when both succeed, "X" and "10.0.1" join
                    // as "X 10.0.1".
                    WindowsVersion += " " + computerInfo.OSVersion;
                }
                catch { }
                // Both lookups failing leaves null or only a space, which becomes "Undefined".
                if (string.IsNullOrEmpty(WindowsVersion?.Trim()))
                {
                    WindowsVersion = "Undefined";
                }
            })
            { Priority = ThreadPriority.Lowest, IsBackground = true }.Start();
            Attachments = new List<string>();
            Email = string.Empty;
            // Email is set separately beforehand because Clear does not touch it.
            Clear();
        }

        public void Clear()
        {
            Message = string.Empty;
            Attachments = new List<string>();
            Subject = string.Empty;
        }
    }
}

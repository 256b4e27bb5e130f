/*
 * Holds the observable state of a duplicate-file search: chosen folders, found files, progress,
 * the file being handled and result flags. Every property reads and writes through the inherited
 * GetValue/SetValue pair, keyed by a lambda that names the property itself.
 */
using System.Collections.Generic;

namespace ElreRo.Common.Entities
{
    public class DuplicatesFinderModel : PropertyChangedNotification
    {
        public bool SelectAll
        {
            get { return GetValue(() => SelectAll); }
            set { SetValue(() => SelectAll, value); }
        }

        public float Progress
        {
            get { return GetValue(() => Progress); }
            set { SetValue(() => Progress, value); }
        }

        public string DebugMesage
        {
            get { return GetValue(() => DebugMesage); }
            set { SetValue(() => DebugMesage, value); }
        }

        public HashSet<Folder> Folders
        {
            get { return GetValue(() => Folders); }
            set { SetValue(() => Folders, value); }
        }
        public bool HaveResults
        {
            get { return GetValue(() => HaveResults); }
            set { SetValue(() => HaveResults, value); }
        }

        public HashSet<CcFile> Files
        {
            get { return GetValue(() => Files); }
            set { SetValue(() => Files, value); }
        }

        public string CurrentFile
        {
            get { return GetValue(() => CurrentFile); }
            set { SetValue(() => CurrentFile, value); }
        }

        /// <summary>
        /// Both collections start as empty sets so code can add folders and files right away; the
        /// other properties are not set here.
        /// </summary>
        public DuplicatesFinderModel()
        {
            Files = new HashSet<CcFile>();
            Folders = new HashSet<Folder>();
        }

    }
}

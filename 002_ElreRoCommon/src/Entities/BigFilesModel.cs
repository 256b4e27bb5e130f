/*
 * Holds the settings and results of a large-file search: a size threshold with lower and upper
 * values, progress, the file currently examined, a results flag and the sets of files and folders
 * found. Setting the threshold also rewrites its human-readable text, so the two stay in step.
 */
using ElreRo.Common.Extensions;
using System;
using System.Collections.Generic;

namespace ElreRo.Common.Entities
{
    public class BigFilesModel : PropertyChangedNotification
    {
        public HashSet<CcFile> Files { get => GetValue(() => Files); set => SetValue(() => Files, value); }
        public HashSet<Folder> Folders { get => GetValue(() => Folders); set => SetValue(() => Folders, value); }

	public long BigFile
	{
		get => GetValue(() => BigFile); 
		set
		{
			SetValue(() => BigFile, value);
			// Reads BigFile back after SetValue, so the text always matches the stored value; both
			// setters go through the inherited store.
			BigFileDefinition = BigFile.ConvertBytesMinimized(true);
		}
	}
	
        public long BigFileMin { get => GetValue(() => BigFileMin); set => SetValue(() => BigFileMin, value); }
        public long BigFileMax { get => GetValue(() => BigFileMax); set => SetValue(() => BigFileMax, value); }
        public string BigFileDefinition { get => GetValue(() => BigFileDefinition); set => SetValue(() => BigFileDefinition, value); }
        public float Progress { get => GetValue(() => Progress); set => SetValue(() => Progress, value); }
        public string BigFileCurrentFile { get => GetValue(() => BigFileCurrentFile); set => SetValue(() => BigFileCurrentFile, value); }
        public bool HaveResults { get => GetValue(() => HaveResults); set => SetValue(() => HaveResults, value); }

        public BigFilesModel()
        {
            // Defaults: upper value 1,000,000,000 and lower value 1,000,000 bytes; nothing here
            // clamps BigFile between them.
            BigFileMax = 1000000000;
            BigFileMin = 1000000;
            // Assigning through the setter also fills BigFileDefinition, so a new model already
            // has display text.
            BigFile = 1000000;
            Folders = new HashSet<Folder>();
            Files = new HashSet<CcFile>();
        }
    }
}

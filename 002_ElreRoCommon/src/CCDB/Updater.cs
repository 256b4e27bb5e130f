/*
 * Brings the local definition store up to date from the definitions web URL. Update skips the
 * download when the local index date lies less than 23 hours back or its version is not below the
 * remote one. Otherwise it downloads, checks and stores each data file the engine supports, and
 * writes the new index last. Files stay encrypted on disk, and Reader checks them again when it
 * reads them.
 */
using ElreRo.Common.CCDB.Model;
using ElreRo.Common.Encryptors;
using ElreRo.Common.Extensions;
using System;
using System.Linq;

namespace ElreRo.Common.CCDB
{
    public class Updater : Base
    {
        private TimeSpan _noUpdateSpan => new TimeSpan(23, 0, 0);
        public void Update() => TryCatch.Exec(() =>
        {
            FileLogger.Log(LogType.Error, "CCDB.Updater START");
            var localFilesJsonFileContent = GetLocalFilesJson();
            var localFilesModel = DeserializeFilesJson(localFilesJsonFileContent);
            // A missing local index deserializes to version 0, so in that case only the date check
            // can stop the update here.
            if (localFilesModel != null && (DateTime.UtcNow - localFilesModel.date.ConvertToUTCDate()) < _noUpdateSpan)
            {
                FileLogger.Log(LogType.Error, $"CCDB.Updater EXIT have newest version already. db date: {localFilesModel.date.ConvertToUTCDate()}");
                return;
            }
            var remoteFilesJsonFileContent = GetRemoteFilesJson();
            var remoteFilesModel = DeserializeFilesJson(remoteFilesJsonFileContent);
            if (remoteFilesModel == null)
            {
                return;
            }
            // The remote version must be strictly higher; an equal version counts as current.
            if (localFilesModel != null && localFilesModel.version >= remoteFilesModel.version)
            {
                FileLogger.Log(LogType.Error, $"CCDB.Updater EXIT have newest version already. db save version: {localFilesModel.version}");
                return;
            }
            if (remoteFilesModel.files == null)
            {
                return;
            }
            // Entries that need a newer engine are neither downloaded nor saved, and they do not
            // stop the loop.
            foreach (var remoteFile in remoteFilesModel.files.Where(f => f.engineVersion <= engineVersion))
            {
                var fileContent = GetRemoteFileJson(remoteFile.fileName);
                if (IsFileValid(remoteFilesModel, remoteFile, fileContent))
                {
                    var decryptedFileContent = GetDecryptedFileContent(fileContent, remoteFile);
                    if (remoteFile.hash.Equals(EncryptorHelper.Get256Hash(decryptedFileContent)))
                    {
                        // The still encrypted download is saved, matching what Reader expects to
                        // find on disk.
                        SaveJsonFile(remoteFile.fileName, fileContent);
                    }
                }
                else
                {
                    // A bad signature ends the run before the index is saved, so the old index
                    // stays and a later run tries again.
                    return;
                }
            }
            // The index is written only after its data files, so a reader never sees new entries
            // before their files exist.
            SaveJsonFile(_filesJsonPath, remoteFilesJsonFileContent);
            FileLogger.Log(LogType.Error, "CCDB.Updater EXIT UPDATED");
        }, null);
    }
}

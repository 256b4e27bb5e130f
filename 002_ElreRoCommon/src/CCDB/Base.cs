/*
 * Shared plumbing for the definition store: an index file, files.json, lives in an updates folder
 * under the application base path next to the data files it lists, and the same files can be
 * fetched from the definitions web URL. Files stay encrypted on disk. A caller checks a file's RSA
 * signature with IsFileValid, decrypts it with GetDecryptedFileContent, and then compares the
 * listed hash with the hash of the plain text. Updater and Reader both build on these helpers.
 */
using ElreRo.Common.CCDB.Model;
using ElreRo.Common.Encryptors;
using ElreRo.Common.LicenseHelper;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace ElreRo.Common.CCDB
{
    public abstract class Base
    {
        /// <summary>
        /// Index entries whose engineVersion is above this value are skipped by Updater.
        /// </summary>
        protected const long engineVersion = 1;
        private string _updatesPath =>
            Path.GetDirectoryName(_filesJsonPath);

        protected string _filesJsonPath =>
            System.IO.Path.Combine(Constants.BasePath, "updates", "files.json");

        protected String GetDecryptedFileContent(String fileContent, FileModel fileModel) =>
            EncryptorHelper.Decrypt(fileContent, GetKey(fileModel));

        protected Boolean IsFileValid(FilesModel remoteFilesModel, FileModel remoteFile, String fileContent) =>
            RSAHelper.Verify(fileContent, remoteFile.sig, Constants.SignaturePubKey);

        protected void SaveJsonFile(String fileName, String fileContent) =>
            TryCatch.Exec(() =>
            {
                // Empty content is never written, so an empty download cannot blank out an
                // existing file.
                if (string.IsNullOrEmpty(fileContent))
                {
                    return;
                }

                var filePath = GetUpdatesFilePath(fileName);
                if (filePath == null)
                {
                    return;
                }

                // Creates the updates folder on first use; nothing is written if the name was
                // rejected.
                Directory.CreateDirectory(_updatesPath);
                System.IO.File.WriteAllText(filePath, fileContent);
            }, null);

        /// <summary>
        /// An empty string and a parse failure both yield a fresh FilesModel with version 0 and an
        /// empty file list.
        /// </summary>
        protected FilesModel DeserializeFilesJson(String json) =>
            TryCatch.Exec(() => !string.IsNullOrEmpty(json) ? JsonConvert.DeserializeObject<FilesModel>(json) : new FilesModel(),
                ex => new FilesModel());

        protected String GetRemoteFilesJson() => new WebClient().GetString(Constants.DefinitionsWebUrl + "/files.json");

        protected String GetRemoteFileJson(String fileName) => new WebClient().GetString(Constants.DefinitionsWebUrl + "/" + fileName);

        protected String GetLocalFilesJson() => ReadAllFromFile(_filesJsonPath);

        protected String GetLocalFileJson(String fileName)
        {
            var filePath = GetUpdatesFilePath(fileName);
            return filePath == null ? String.Empty : ReadAllFromFile(filePath);
        }

        /// <summary>
        /// Returns a full path inside the updates folder, or null for an empty name or a name that
        /// resolves outside it; for example "../x.json" resolves above the folder and gives null.
        /// </summary>
        private String GetUpdatesFilePath(String fileName) => TryCatch.Exec(() =>
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(_updatesPath) ? "." : _updatesPath);
            // The trailing separator keeps a sibling folder such as "updatesX" from passing the
            // prefix check.
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }, ex => null);

        /// <summary>
        /// A missing file or a read failure gives an empty string rather than an exception.
        /// </summary>
        private String ReadAllFromFile(String filePath) => TryCatch.Exec(() => System.IO.File.Exists(filePath) ? System.IO.File.ReadAllText(filePath) : String.Empty, ex => String.Empty);

        private string GetKeyBase()
        {
            return "KEY_PLACEHOLDER";
        }

        private String GetKey(FileModel remoteFile)
        {
            // The key is the base string followed by the hash characters at these eight positions,
            // so the hash must be at least 56 characters long.
            var keyParts = new[] { 4, 14, 19, 23, 38, 41, 42, 55 }.ToList();
            var key = GetKeyBase();
            keyParts.ForEach(i => key += remoteFile.hash[i]);
            return key;
        }
    }
}

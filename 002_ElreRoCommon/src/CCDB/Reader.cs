/*
 * Serves the locally stored definitions to callers, grouped by the func tag of each index entry.
 * Every request reads the local index again, keeps the entries with the asked tag, and returns the
 * decrypted text of each stored file only when both its signature and its hash match. The texts
 * are then split into lines, so the three public methods each return one item per non-empty line.
 */
using ElreRo.Common.CCDB.Model;
using ElreRo.Common.Encryptors;
using ElreRo.Common.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Common.CCDB
{
    public class Reader : Base
    {
        #region function methoods
        /// <summary>
        /// Each line reads "name;id"; when two lines share an id the later one wins, so "A;x"
        /// followed by "B;x" maps x to B.
        /// </summary>
        public Dictionary<String, BrowserExtensionModel> GetChromeExtensions() =>
            GetLines(GetFuncContent("chromium_ext")).Select(k => ParseBrowserExtensionModel(k)).Where(k => k != null).GroupBy(i => i.Id).Select(g => g.LastOrDefault())
            .ToDictionary(k => k.Id, v => v);

        public ParallelQuery<String> GetBrowserNotifications() =>
            GetLines(GetFuncContent("pn_spam")).Distinct().AsParallel();

        public ParallelQuery<String> GetWhiteList() =>
            GetLines(GetFuncContent("wht")).Distinct().AsParallel();

        #endregion

        #region Helpers
        BrowserExtensionModel ParseBrowserExtensionModel(String line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }
            var parsedLine = line.Split(new[] { ';' });
            // Lines with fewer than two fields are dropped, and any fields after the second are
            // ignored.
            if (parsedLine.Count() < 2)
            {
                return null;
            }
            return new BrowserExtensionModel
            {
                Id = parsedLine[1],
                Name = parsedLine[0]
            };
        }

        /// <summary>
        /// Only "\n" separates lines, so any "\r" stays at the end of a line.
        /// </summary>
        IEnumerable<String> GetLines(List<String> filesContent) =>
            filesContent.SelectMany(i => i.Split(new String[] { "\n" }, StringSplitOptions.RemoveEmptyEntries));

        List<String> GetFuncContent(String func)
        {
            List<String> ret = new List<string>();
            var filesModel = DeserializeFilesJson(GetLocalFilesJson());
            if (filesModel == null || filesModel.files == null || !filesModel.files.Any())
            {
                return ret;
            }
            // The tag match ignores case, and every entry with that tag adds its own text to the
            // result.
            foreach (var f in filesModel.files.Where(f => f.func.Equals(func, StringComparison.InvariantCultureIgnoreCase)))
            {
                var fileContent = GetLocalFileJson(f.fileName);
                if (IsFileValid(filesModel, f, fileContent))
                {
                    var fileDecryptedContent = GetDecryptedFileContent(fileContent, f);
                    // The hash is compared on the decrypted text, so a file that was decrypted
                    // with the wrong key is left out.
                    if (f.hash.Equals(EncryptorHelper.Get256Hash(fileDecryptedContent)))
                    {
                        ret.Add(fileDecryptedContent);
                    }
                }
            }
            return ret;
        }
        #endregion
    }
}

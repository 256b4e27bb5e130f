/*
 * Reports progress as a float, the file currently being handled and a set of removed paths.
 */
using System.Collections.Generic;

namespace ElreRo.Common.Comunication.Response
{
    public class BigFileResponse
    {
        public float Progress { get; set; }

        public string CurrentFile { get; set; }

        public HashSet<string> RemovedPaths { get; set; }
    }
}

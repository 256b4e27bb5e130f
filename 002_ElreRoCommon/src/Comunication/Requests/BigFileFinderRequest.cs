/*
 * Request data naming a size threshold and a set of paths; it has no behavior of its own.
 */
using System.Collections.Generic;

namespace ElreRo.Common.Comunication.Requests
{
    public class BigFileFinderRequest
    {
        public long BigSize { get; set; }
        public HashSet<string> Paths { get; set; }
    }
}

/*
 * Request data holding only a set of paths, so any duplicate path appears once.
 */
using System.Collections.Generic;

namespace ElreRo.Common.Comunication.Requests
{
    public class DuplicatesRequest
    {
        public HashSet<string> Paths { get; set; }
    }
}

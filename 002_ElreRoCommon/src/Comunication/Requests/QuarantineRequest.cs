/*
 * Holds a destination string and a set of ids; the set keeps each id only once.
 */
using ElreRo.Common.Entities;
using System.Collections.Generic;

namespace ElreRo.Common.Comunication.Requests
{
    public class QuarantineRequest
    {
        public string ExtractTo { get; set; }

        public HashSet<string> IdsToExtarct { get; set; }

    }
}

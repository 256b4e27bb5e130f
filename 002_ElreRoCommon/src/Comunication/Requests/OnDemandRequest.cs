/*
 * Request data holding an ordered list of paths, kept as plain data.
 */
using System.Collections.Generic;

namespace ElreRo.Common.Comunication.Requests
{
    public class OnDemandRequest
    {
        public List<string> PathToScan { get; set; }
    }
}

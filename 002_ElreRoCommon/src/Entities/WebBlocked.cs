/*
 * Describes one blocked web access: its URL, its threat types, a process name and an IP address.
 */
using ElreRo.Common.Enums;
using System;
using System.Collections.Generic;

namespace ElreRo.Common.Entities
{
    public class WebBlocked
    {
        public string Url { get; set; }
        public List<WebThreatType> Type { get; set; }
        public string ProcessName { get; set; }
        public string Ip { get; set; }
    }
}

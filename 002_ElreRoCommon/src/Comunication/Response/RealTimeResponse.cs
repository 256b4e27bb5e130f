/*
 * Reports the Arw, initialized and started flags, a Guid that marks a change and an info message.
 */
using System;

namespace ElreRo.Common.Comunication.Response
{
    public class RealTimeResponse
    {
        public bool Arw { get; set; }

        public bool Initialized { get; set; }

        public bool Started { get; set; }

        public Guid RealtimeChangeHash { get; set; }

        public string InfoMsg { get; set; }
    }
}

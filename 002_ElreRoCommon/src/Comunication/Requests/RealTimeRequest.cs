/*
 * Three boolean flags (Arw, Initialize, Start) carried as plain data with no behavior.
 */
namespace ElreRo.Common.Comunication.Requests
{
    public class RealTimeRequest
    {
        public bool Arw { get; set; }


        public bool Initialize { get; set; }

        public bool Start { get; set; }
    }
}

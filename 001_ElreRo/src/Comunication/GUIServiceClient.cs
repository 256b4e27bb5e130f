using ElreRo.Common.Comunication;

namespace ElreRo.Comunication
{
    /// <summary>
    /// The GUI's link to the background service.
    /// </summary>
    public static class GUIServiceClient
    {
        // No transport yet: envelopes are dropped and Ready stays false until it is written.
        public static bool Ready { get; private set; }

        public static void SendEnvelope(Envelope envelope)
        {
        }
    }
}

using ElreRo.Common.Comunication;

namespace ElreRo.Controllers
{
    /// <summary>
    /// A controller that takes the envelopes its service station sends.
    /// </summary>
    interface IControler
    {
        void ReceivedEnvelope(Envelope envelope);
    }
}

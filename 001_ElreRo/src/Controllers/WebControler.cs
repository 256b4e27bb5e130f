/*
 * Handles envelopes from the web station. Infection messages replace the static WebBlocked record
 * and raise InfectionReceived, and Started messages raise StartedReceived.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Language;
using System;

namespace ElreRo.Controllers
{
    class WebControler : BaseEnvelopeControler<WebControler>, IControler
    {
        public static WebBlocked WebBlocked = new WebBlocked();

        public static event EventHandler InfectionReceived;
        public static event EventHandler StartedReceived;
        public static event EventHandler EnvelopeReceived;

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            TryCatch.Exec(() =>
            {
                StationStatus = envelope.StationStatus;

                // An empty payload stops handling here. Started messages therefore need a payload
                // to raise StartedReceived, even though their handler ignores it.
                if (string.IsNullOrEmpty(envelope.SerializedData))
                {
                    return;
                }


                switch (envelope.Type)
                {
                    case MessageType.Infection:
                        HandleInfectionEnvelope(envelope);
                        break;
                    case MessageType.Started:
                        HandleStartedEnvelope(envelope);
                        break;
                }
            }, null, () => { EnvelopeReceived?.Invoke(this, null); });
        }

        private void HandleStartedEnvelope(Envelope envelope)
        {
            StartedReceived?.Invoke(this, null);
        }

        private void HandleInfectionEnvelope(Envelope envelope)
        {
            WebBlocked = envelope.GetData<WebBlocked>();

            InfectionReceived?.Invoke(this, null);
        }
    }
}

/*
 * Mirrors real-time protection messages into static snapshots and announces each one through an
 * event. The envelope's status is stored first, and then its message type picks the handler. Info,
 * infection and blocked-item messages each replace their own snapshot when a payload is present,
 * while other types only update the status. RealTimeStartStop sends the start or stop request to
 * the real-time station.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Language;
using System;


namespace ElreRo.Controllers
{
    class RealTimeControler : BaseEnvelopeControler<RealTimeControler>, IControler
    {
        /// <summary>
        /// The snapshots hold the last deserialized payload of each kind and are replaced whole,
        /// never merged.
        /// </summary>
        public static RealTimeResponse RealTimeResponse = new RealTimeResponse();
        
        
        public static ScanedItem ScanedItem = new ScanedItem();
        public static ArwBlocked ArwBlocked = new ArwBlocked();

        public static event EventHandler RealtimeInfoReceived;
        public static event EventHandler RealtimeInfectionReceived;
        public static event EventHandler ArwBlockedReceived;

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            TryCatch.Exec(() =>
            {
                StationStatus = envelope.StationStatus;

                // Handlers raise their event even when the payload is empty, so listeners then
                // read the previous snapshot again.
                switch (envelope.Type)
                {
                    case MessageType.Info:
                        HandleInfoEnvelope(envelope);
                        break;
                    case MessageType.Infection:
                        HandleInfectionEnvelope(envelope);
                        break;

                    case MessageType.ArwBlocked:
                        HandelArwBlockedEnvelope(envelope);
                        break;
                }
            });            
        }

        private void HandelArwBlockedEnvelope(Envelope envelope)
        {
            if (!string.IsNullOrEmpty(envelope.SerializedData))
            {
                ArwBlocked = envelope.GetData<ArwBlocked>();
            }

            ArwBlockedReceived?.Invoke(this, null);
        }

        private void HandleInfectionEnvelope(Envelope envelope)
        {
            if (!string.IsNullOrEmpty(envelope.SerializedData))
            {
                ScanedItem = envelope.GetData<ScanedItem>();
            }

            RealtimeInfectionReceived?.Invoke(this, null);
        }

        private void HandleInfoEnvelope(Envelope envelope)
        {
            if (!string.IsNullOrEmpty(envelope.SerializedData))
            {                
                RealTimeResponse = envelope.GetData<RealTimeResponse>();
            }

            RealtimeInfoReceived?.Invoke(this, null);
        }

        /// <summary>
        /// No payload is attached; the request type alone tells the station whether to start or
        /// stop.
        /// </summary>
        public static void RealTimeStartStop(bool start)
        {          
            Comunication.GUIServiceClient.SendEnvelope(new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.RealTime,
                Type = start ? MessageType.StartRequest : MessageType.StopRequest
            });
        }
    }
}

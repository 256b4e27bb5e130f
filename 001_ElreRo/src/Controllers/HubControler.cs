/*
 * Handles the GUI's exchange with the hub station. It sends the GUI's process id on construction
 * and again whenever the Windows session is unlocked, and tells the hub when the UI is stopping.
 * Incoming ServiceStoped, ServiceStarted and STOPALL envelopes become static events. Payloads are
 * not read; only the message type and station status matter.
 */
using ElreRo.Common.Comunication;
using ElreRo.Common;
using ElreRo.Comunication;
using System;
using System.Diagnostics;
using ElreRo.Common.Entities;

namespace ElreRo.Controllers
{
    internal class HubControler : BaseEnvelopeControler<HubControler>, IControler
    {
        public static event EventHandler ServiceStopedReceived;
        public static event EventHandler ServiceStartedReceived;
        public static event EventHandler STOPALLReceived;

        /// <summary>
        /// Building the instance sends GuiInfo at once and subscribes to the static
        /// SystemEvents.SessionSwitch event, which keeps a reference to this instance.
        /// </summary>
        public HubControler()
        {
            SendGuiInfo();
            Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
        }

        void SystemEvents_SessionSwitch(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // Only SessionUnlock is acted on; other switch reasons are ignored.
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionSwitchReason.SessionUnlock:
                    //I returned to my desk
                    SendGuiInfo();
                    break;
            }
        }

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            // There is no SerializedData check, because none of these handlers use the payload;
            // other message types only update StationStatus.
            TryCatch.Exec(() =>
            {
                StationStatus = envelope.StationStatus;

                switch (envelope.Type)
                {
                    case MessageType.ServiceStoped:
                        HandleServiceStopedEnvelope(envelope);
                        break;

                    case MessageType.ServiceStarted:
                        HandleServiceStartedEnvelope(envelope);
                        break;

                    case MessageType.STOPALL:
                        HandleSTOPALLEnvelope(envelope);
                        break;
                }
            });
        }

        private void HandleSTOPALLEnvelope(Envelope envelope)
        {
            STOPALLReceived?.Invoke(this, null);
        }

        private void HandleServiceStartedEnvelope(Envelope envelope)
        {
            ServiceStartedReceived?.Invoke(this, null);
        }

        private void HandleServiceStopedEnvelope(Envelope envelope)
        {
            ServiceStopedReceived?.Invoke(this, null);
        }

        public static void UiStopping()
        {
            GUIServiceClient.SendEnvelope(new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.Hub,
                Type = MessageType.UiStoping
            });
        }

        public static void SendGuiInfo()
        {
            Envelope envelope = new ()
            {
                Sender = Station.Gui,
                Receiver = Station.Hub,
                Type = MessageType.Info
            };

            // Sends only the id of the running GUI process.
            GuiInfo guiInfo = new()
            {
                GuiProcessId = Process.GetCurrentProcess().Id
            };
            envelope.SetData(guiInfo);

            GUIServiceClient.SendEnvelope(envelope);
        }
    }
}

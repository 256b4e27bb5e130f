/*
 * Tracks the update station for the GUI. It polls engine info every five seconds, keeps the last
 * engine info and progress in static fields, and turns each incoming update message into a static
 * event. ReceivedEnvelopeInner routes by message type to one handler per type. Most handlers only
 * raise their event, but the engine info, progress and finished handlers first store a payload.
 * StartUpdate and StopUpdate send commands to the update station, and their results come back
 * later as envelopes.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Comunication.Response;
using ElreRo.Comunication;
using System;
using Timer = System.Timers.Timer;

namespace ElreRo.Controllers
{
    class UpdateControler : BaseEnvelopeControler<UpdateControler>, IControler
    {
        Timer _requestDataTimer;

        /// <summary>
        /// Replaced by every EngineInfo reply, and by an UpdateFinished reply that carries a
        /// payload.
        /// </summary>
        public static EngineInfoResponse EngineInfoModel = new EngineInfoResponse();
        /// <summary>
        /// Replaced by every Progress reply before ProgressReceived fires.
        /// </summary>
        public static UpdateProgressResponse UpdateProgressModel = new UpdateProgressResponse();

        public static event EventHandler EngineInfoReceived;
        public static event EventHandler UpdateAvailableReceived;
        public static event EventHandler ProgressReceived;
        public static event EventHandler InstallingUpdatesReceived;
        public static event EventHandler UpdateFinishedReceived;
        public static event EventHandler UpdateNotAvailableReceived;
        public static event EventHandler InfoReceived;
        public static event EventHandler InternetConnectionLostReceived;

        /// <summary>
        /// The timer starts here and, with AutoReset, keeps firing every five seconds for as long
        /// as the controller exists.
        /// </summary>
        public UpdateControler()
        {
            _requestDataTimer = new Timer();
            _requestDataTimer.Interval = 5 * 1000;
            _requestDataTimer.AutoReset = true;
            _requestDataTimer.Elapsed += _requestDataTimer_Tick;
            _requestDataTimer.Start();
        }

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            TryCatch.Exec(() =>
            {
                // Envelope types not listed below are ignored.
                StationStatus = envelope.StationStatus;
                switch (envelope.Type)
                {
                    case MessageType.EngineInfo:
                        HandleEngineInfo(envelope);
                        return;

                    case MessageType.UpdateAvailable:
                        HandleUpdateAvailable(envelope);
                        return;

                    case MessageType.Progress:
                        HandleProgress(envelope);
                        return;

                    case MessageType.InstallingUpdates:
                        HandleInstallingUpdates(envelope);
                        return;

                    case MessageType.UpdateFinished:
                        HandleUpdateFinished(envelope);
                        return;

                    case MessageType.UpdateNotAvailable:
                        HandleUpdateNotAvailable(envelope);
                        return;

                    case MessageType.Info:
                        HandleInfo(envelope);
                        return;
                    case MessageType.InternetConnectionLost:
                        HandleInternetConnectionLost(envelope);
                        return;
                }
                ;
            });
        }
        void HandleEngineInfo(Envelope envelope)
        {
            EngineInfoModel = envelope.GetData<EngineInfoResponse>();
            EngineInfoReceived?.Invoke(this, null);
        }

        void HandleUpdateAvailable(Envelope envelope)
        {
            UpdateAvailableReceived?.Invoke(this, null);
        }
        void HandleProgress(Envelope envelope)
        {
            UpdateProgressModel = envelope.GetData<UpdateProgressResponse>();
            ProgressReceived?.Invoke(this, null);
        }
        void HandleInstallingUpdates(Envelope envelope)
        {

            InstallingUpdatesReceived?.Invoke(this, null);
        }
        void HandleUpdateFinished(Envelope envelope)
        {
            // An UpdateFinished reply without engine data keeps the previous EngineInfoModel, so
            // this handler never sets it to null.
            var engineInfoModel = envelope.GetData<EngineInfoResponse>();
            if (engineInfoModel != null)
                EngineInfoModel = engineInfoModel;

            UpdateFinishedReceived?.Invoke(this, null);
        }
        void HandleUpdateNotAvailable(Envelope envelope)
        {
            UpdateNotAvailableReceived?.Invoke(this, null);
        }
        void HandleInfo(Envelope envelope)
        {
            InfoReceived?.Invoke(this, null);
        }
        void HandleInternetConnectionLost(Envelope envelope)
        {
            InternetConnectionLostReceived?.Invoke(this, null);
        }
        private void _requestDataTimer_Tick(object sender, EventArgs e)
        {
            // EngineInfo is used here as the request; the reply comes back with the same
            // type and is handled by HandleEngineInfo.
            GUIServiceClient.SendEnvelope(new Envelope { Sender = Station.Gui, Receiver = Station.Update, Type = MessageType.EngineInfo });
        }

        public static void StopUpdate()
        {
            var request = new Envelope { Sender = Station.Gui, Receiver = Station.Update, Type = MessageType.StopUpdate };
            GUIServiceClient.SendEnvelope(request);
        }
        /// <summary>
        /// The update type is sent as the payload, and Full is used when the caller passes none.
        /// </summary>
        public static void StartUpdate(UpdateType updateType = UpdateType.Full)
        {
            var request = new Envelope { Sender = Station.Gui, Receiver = Station.Update, Type = MessageType.StartUpdate };
            request.SetData(updateType);
            GUIServiceClient.SendEnvelope(request);
        }
    }
}

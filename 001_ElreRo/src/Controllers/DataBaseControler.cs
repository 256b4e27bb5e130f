/*
 * Keeps the GUI's copy of settings and scan history in static fields, swaps it with the database
 * station through envelopes, and raises static events when replies arrive. Creating the controller
 * asks for settings at once. ReceivedEnvelopeInner routes each reply by message type to a handler,
 * which updates the shared models and then fires the matching event. Outgoing requests go through
 * RequestSettings and RequestHistory, which both send GUI-to-Database envelopes. Listeners read
 * SettingsModel, HistoryModel and HistoryList after the events, so every subscriber shares these
 * fields.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Comunication;
using ElreRo.Language;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ElreRo.Controllers
{
    class DataBaseControler : BaseEnvelopeControler<DataBaseControler>, IControler
    {
        /// <summary>
        /// Set only after the first settings reply whose payload reports IsReady, and only after
        /// SettingsReceived has fired for that reply.
        /// </summary>
        public static bool IsReady = false;
        public static event EventHandler SettingsReceived;
        public static event EventHandler HistoryReceived;
        public static event EventHandler OnDemandResultsReceived;
        public static event EventHandler TrialExpired;

        public static event EventHandler FastSettingsChanged;

        public static SettingsModel SettingsModel = new SettingsModel();
        public static List<HistoryModel> HistoryList = new List<HistoryModel>();
        /// <summary>
        /// The same instance is kept for the whole run and on-demand results are copied into it, so
        /// references held elsewhere stay current.
        /// </summary>
        public static HistoryModel HistoryModel = new HistoryModel { EnableNotification = true };

        public DataBaseControler()
        {
            // Sent without a payload, so this asks for the stored settings rather than saving any.
            RequestSettings();
        }

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            TryCatch.Exec(() =>
            {
                // StationStatus belongs to this controller's closed generic base, so each
                // controller type tracks its own station status. Envelope types not listed below
                // are ignored.
                StationStatus = envelope.StationStatus;

                switch (envelope.Type)
                {
                    case MessageType.Settings:
                        HandleSettingsEnvelope(envelope);
                        return;

                    case MessageType.HistoryGet:
                        HandleHistoryEnvelope(envelope);
                        return;

                    case MessageType.OnDemandResults:
                        HandleOnDemandEnvelope(envelope);
                        return;

                }
                ;
            });
        }
        void HandleOnDemandEnvelope(Envelope envelope)
        {
            var hModel = envelope.GetData<HistoryModel>();
            // Nulls are dropped first because the name rewrites below dereference every entry.
            hModel.ThreatsOnLastScan.RemoveWhere(t => t == null);

            hModel.ThreatsOnLastScan.Where(t => t.Type == Common.Enums.TypeType.Extension).ForEach(t => t.ThreatName = t.ThreatName.Trim() + " " + Resources.UnwantedExtension);
            // Extension threats keep their own trimmed name plus a suffix; ad entries take their
            // trimmed file name instead.
            hModel.ThreatsOnLastScan.Where(t => t.Type == Common.Enums.TypeType.SpamAds).ForEach(t => t.ThreatName = t.FileName.Trim() + " " + Resources.Ads);

            // Unresolved threats come before resolved ones (false sorts first), reboot-type
            // threats come first within each group, and then entries sort by path.
            hModel.ThreatsOnLastScan = hModel.ThreatsOnLastScan.OrderBy(h => h.Resolved).ThenByDescending(h => h.IsRebootType).ThenBy(h => h.Path).ToHashSet();

            HistoryModel.ScanDate = hModel.ScanDate;
            HistoryModel.ThreatsFound = hModel.ThreatsFound;
            HistoryModel.TotalThreatsFound = hModel.TotalThreatsFound;
            HistoryModel.SystemScanDate = hModel.SystemScanDate;
            HistoryModel.ScannedOnLastScan = hModel.ScannedOnLastScan;
            HistoryModel.DurationLastScan = hModel.DurationLastScan;
            HistoryModel.StartOverLastScan = hModel.StartOverLastScan;

            // The set is cleared and refilled instead of replaced, so the set instance held by
            // HistoryModel does not change.
            HistoryModel.ThreatsOnLastScan.Clear();
            HistoryModel.ThreatsOnLastScan.UnionWith(hModel.ThreatsOnLastScan.Where(t => t != null));


            OnDemandResultsReceived?.Invoke(this, null);
        }
        void HandleHistoryEnvelope(Envelope envelope)
        {
            // Replaces the list reference, so code that kept the old list does not see the new
            // one.
            HistoryList = envelope.GetData<List<HistoryModel>>();
            HistoryReceived?.Invoke(this, null);
        }
        void HandleSettingsEnvelope(Envelope envelope)
        {
            var settings = envelope.GetData<SettingsModel>();

            // True means this reply is the first ready one.
            bool becameReady = false;
            // Checked before the copy below, against the previous IsReady value, so only the first
            // ready reply counts.
            if (!IsReady && settings.IsReady())
                becameReady = true;

            SettingsModel.License = settings.License;
            SettingsModel.SetValuesFrom(settings);

            // The flag is cleared and the model is sent back, and RequestSettings attaches it only
            // if the model reports IsReady. TrialExpired fires only while the status is Trial.
            if (SettingsModel.NotifyTrialExpired)
            {
                SettingsModel.NotifyTrialExpired = false;
                RequestSettings(SettingsModel);
                if (SettingsModel.AppStatus == Common.Enums.AppStatus.Trial)
                    TrialExpired?.Invoke(this, null);
            }
            SettingsReceived?.Invoke(this, null);
            // Because SettingsReceived is raised before this line, handlers still see IsReady as
            // false during the first ready reply.
            if (becameReady)
                IsReady = true;
        }

        public static void FireFastSettingsChanged()
        {
            FastSettingsChanged?.Invoke(null, null);
        }

        /// <summary>
        /// Changes only the local SettingsModel and sends nothing. A negative pauseTime turns
        /// scanning off and a value above 2000 pauses until DateTime.MaxValue. Any other value
        /// pauses for that many minutes, so 15 at 10:00 gives 10:15. When scanning is already off,
        /// RealTimePausedTill ends up null.
        /// </summary>
        public void PauseRealTime(int pauseTime)
        {
            // Uses the real-time controller's station status, not this controller's.
            if (BaseEnvelopeControler<RealTimeControler>.StationStatus != StationStatus.Started)
                return;

            if (pauseTime < 0)
            {
                SettingsModel.RealTimeScanEnabled = false;
                return;
            }
            if (pauseTime > 2000)
            {
                SettingsModel.RealTimePausedTill = null;
                SettingsModel.RealTimePausedTill = SettingsModel.RealTimeScanEnabled ? DateTime.MaxValue : SettingsModel.RealTimePausedTill;
            }
            else
            {
                SettingsModel.RealTimePausedTill = null;
                SettingsModel.RealTimePausedTill = SettingsModel.RealTimeScanEnabled ? DateTime.Now.AddMinutes(pauseTime) : SettingsModel.RealTimePausedTill;
            }
        }
        /// <summary>
        /// Without a ready model the envelope carries no data and works as a fetch. With one, the
        /// envelope carries the model and UnsaveChanges is reset to 0.
        /// </summary>
        public static void RequestSettings(SettingsModel setingsData = null)
        {
            var request = new Envelope { Sender = Station.Gui, Receiver = Station.Database, Type = MessageType.Settings };
            if (setingsData?.IsReady() == true)
            {
                request.SetData<SettingsModel>(setingsData);
                SettingsModel.UnsaveChanges = 0;
            }
            GUIServiceClient.SendEnvelope(request);
        }
        /// <summary>
        /// Uses OnDemandResults, not HistoryGet; a null model leaves the envelope
        /// without a payload.
        /// </summary>
        public static void RequestHistory(HistoryModel historyModel)
        {
            var request = new Envelope { Sender = Station.Gui, Receiver = Station.Database, Type = MessageType.OnDemandResults };
            if (historyModel != null)
                request.SetData<HistoryModel>(historyModel);

            GUIServiceClient.SendEnvelope(request);
        }
    }
}

/*
 * Mirrors the quarantine station's file list in a static set for the GUI and sends the user's
 * actions on checked files back as envelopes. A slow repeating timer polls the station for the
 * list. A one-shot fast timer, restarted by RequestList, sends an extra poll about a second after
 * the last call. Replies are merged into QuarFiles, and QuarantineReceived fires only when that
 * merge changed something. The static actions read checked files through GetCheckedFiles and send
 * Ids, paths or requests to the Quarantine or WhiteList station, while Desinfect works on
 * DataBaseControler.HistoryModel.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Requests;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Comunication;
using ElreRo.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Timer = System.Timers.Timer;

namespace ElreRo.Controllers
{
    class QuarantineControler : BaseEnvelopeControler<QuarantineControler>, IControler
    {
        /// <summary>
        /// Set when the slow timer sends a request and cleared by any reply or by a service
        /// restart; while it is set, slow ticks send nothing.
        /// </summary>
        bool _quarantineRequested = false;
        /// <summary>
        /// Starts at MinValue, so the first slow poll counts as over an hour old and carries the
        /// true flag.
        /// </summary>
        DateTime _quarantineDataReceived = DateTime.MinValue;
        Timer _requestDataTimer;

        /// <summary>
        /// GetCheckedFiles and the merge in ReceivedEnvelopeInner take quarFilesLock around this
        /// set; timer Elapsed handlers run on pool threads.
        /// </summary>
        public static HashSet<QuarFileView> QuarFiles { get; private set; } = new HashSet<QuarFileView>();
        public static object quarFilesLock = new object();

        public static event EventHandler QuarantineReceived;

        /// <summary>
        /// Static but reassigned by each constructor, so RequestList needs a constructed controller
        /// first.
        /// </summary>
        static Timer _requestDataFastTimer;

        public QuarantineControler()
        {
            _requestDataTimer = new Timer();
            _requestDataTimer.Interval = 5 * 1000;
            _requestDataTimer.AutoReset = true;
            _requestDataTimer.Elapsed += _requestDataTimer_Tick;
            _requestDataTimer.Start();

            _requestDataFastTimer = new Timer();
            _requestDataFastTimer.Interval = 1 * 1000;
            // With AutoReset false, each Start yields a single tick.
            _requestDataFastTimer.AutoReset = false;
            _requestDataFastTimer.Elapsed += _requestDataFastTimer_Tick;
            // A request still pending when the service went away has lost its reply.
            HubControler.ServiceStartedReceived += (s, e) => _quarantineRequested = false;
        }

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            // Both lambdas capture this flag, so the finally part knows whether to raise the
            // event.
            bool refresh = false;

            TryCatch.Exec(() =>
            {
                StationStatus = envelope.StationStatus;
                // Any reply, empty or not, clears the pending flag, so the slow timer may ask again
                // on its next tick.
                _quarantineRequested = false;
                if (envelope == null || string.IsNullOrEmpty(envelope.SerializedData))
                    return;

                _quarantineDataReceived = DateTime.Now;

                var receivedData = envelope.GetData<HashSet<QuarFile>>();

                // Keyed by Id; DistinctBy keeps one entry per Id, so ToDictionary does not meet a
                // duplicate key.
                var dictPrevHASH = QuarFiles.DistinctBy(q => q.Id).ToDictionary(q => q.Id, q => q);
                var dictDataHash = receivedData.DistinctBy(q => q.Id).ToDictionary(q => q.Id, q => q);

                lock (quarFilesLock)
                {
                    // Only Ids not yet present are added, as new QuarFileView copies; existing
                    // views and their Checked state stay as they are.
                    foreach (var item in receivedData)
                    {
                        if (!dictPrevHASH.ContainsKey(item.Id))
                        {
                            QuarFiles.Add(item.CloneTo(new QuarFileView()));
                            refresh = true;
                        }
                    }

                    // Take previous Ids {1,2,3} and received {2,3,4}: 4 is added, giving 4 entries
                    // against 3 received, so Id 1 is found missing and removed. When both sides
                    // hold {1,2}, nothing changes and no event fires.
                    if (receivedData.Count != QuarFiles.Count)
                    {
                        refresh = true;

                        var needDelete = dictPrevHASH.Keys.Except(dictDataHash.Keys);

                        var toRemove = new HashSet<QuarFileView>();

                        foreach (var id in needDelete)
                        {
                            toRemove.Add(dictPrevHASH[id]);
                        }

                        foreach (var q in toRemove)
                        {
                            QuarFiles.Remove(q);
                        }
                        // Leaves only the lambda; the aFinaly below still runs and raises the
                        // event.
                        return;
                    }

                }


            }, aFinaly: () =>
            {
                if (refresh)
                    QuarantineReceived?.Invoke(this, null);
            });

        }
        public static List<QuarFileView> GetCheckedFiles()
        {
            lock (quarFilesLock)
            {
                if (QuarFiles == null || !QuarFiles.Any())
                    return new List<QuarFileView>();

                return QuarFiles.Where(f => f != null && f.Checked).ToList();
            }
        }
        private void _requestDataTimer_Tick(object sender, EventArgs e)
        {
            if (_quarantineRequested)
                return;

            _quarantineRequested = true;

            var envelope = new Envelope { Sender = Station.Gui, Receiver = Station.Quarantine, Type = MessageType.StartUpdate };
            // The true payload is attached when the last data is more than an hour old.
            if ((DateTime.Now - _quarantineDataReceived).TotalHours > 1)
                envelope.SetData(true);

            GUIServiceClient.SendEnvelope(envelope);
        }
        /// <summary>
        /// Sends StartUpdate without checking the pending flag and without the hourly payload.
        /// </summary>
        private void _requestDataFastTimer_Tick(object sender, EventArgs e)
        {
            GUIServiceClient.SendEnvelope(new Envelope { Sender = Station.Gui, Receiver = Station.Quarantine, Type = MessageType.StartUpdate });
        }
        /// <summary>
        /// Returns false without sending when nothing is checked; otherwise the station receives
        /// the list of checked Ids.
        /// </summary>
        public static bool DeleteSelected()
        {
            var checkedFiles = GetCheckedFiles();
            if (!checkedFiles.Any())
                return false;

            var envelope = new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.Quarantine,
                Type = MessageType.QuarantineDelete
            };
            envelope.SetData(checkedFiles.Select(q => q.Id).ToList());
            GUIServiceClient.SendEnvelope(envelope);

            return true;
        }
        /// <summary>
        /// Same pattern as DeleteSelected, but with the restore message type.
        /// </summary>
        public static bool RestoreSelected()
        {
            var checkedFiles = GetCheckedFiles();
            if (!checkedFiles.Any())
                return false;

            var envelope = new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.Quarantine,
                Type = MessageType.QuarantineRestore
            };
            envelope.SetData(checkedFiles.Select(q => q.Id).ToList());
            GUIServiceClient.SendEnvelope(envelope);

            return true;
        }
        public static bool WhiteListSelected()
        {
            var checkedFiles = GetCheckedFiles();
            if (!checkedFiles.Any())
                return false;

            // Allow-listing goes by swept path, not quarantine Id, and is sent to
            // WhiteList rather than Quarantine.
            var items = checkedFiles.Select(q => new WhiteListItem(q.SweepedPath)).ToHashSet();

            var envelope = new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.WhiteList,
                Type = MessageType.WhiteListAdd
            };

            envelope.SetData(items);

            GUIServiceClient.SendEnvelope(envelope);

            return true;

        }

        public static bool ExtractSelected()
        {
            var checkedFiles = GetCheckedFiles();
            if (!checkedFiles.Any())
                return false;

            // The Ids come from a second call to GetCheckedFiles. An empty folder path or an empty
            // Id set ends the method without sending.
            var request = new QuarantineRequest()
            {
                ExtractTo = FolderSelector.Get(),
                IdsToExtarct = GetCheckedFiles().Select(q => q.Id).ToHashSet()

            };
            if (string.IsNullOrEmpty(request.ExtractTo))
                return false;

            if (!request.IdsToExtarct.Any())
                return false;

            var envelope = new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.Quarantine,
                Type = MessageType.QuarantineExtract
            };
            envelope.SetData(request);
            GUIServiceClient.SendEnvelope(envelope);
            return false;
        }
        /// <summary>
        /// Unselected, unresolved threats are first marked resolved and Ignored. A request goes out
        /// only if a selected unresolved threat remains. It carries the whole list, including the
        /// threats just ignored, and uses the caller's message type.
        /// </summary>
        public static void Desinfect(MessageType disinfectionType)
        {
            DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(c => !c.Selected && !c.Resolved).ForEach(c => { c.Resolved = true; c.Status = Common.Enums.StatusType.Ignored; });

            if (DataBaseControler.HistoryModel.ThreatsOnLastScan.Where(c => c.Selected && !c.Resolved).Any())
            {
                var envelope = new Envelope
                {
                    Sender = Station.Gui,
                    Receiver = Station.Quarantine,
                    Type = disinfectionType
                };
                envelope.SetData(new DisinfectionRequest
                {
                    Threats = DataBaseControler.HistoryModel.ThreatsOnLastScan.ToList()
                });

                GUIServiceClient.SendEnvelope(envelope);
            }
        }
        /// <summary>
        /// Stop followed by Start restarts the one-second countdown, so calls less than a second
        /// apart produce a single request.
        /// </summary>
        public static void RequestList()
        {
            _requestDataFastTimer.Stop();
            _requestDataFastTimer.Start();
        }
    }
}

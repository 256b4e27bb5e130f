/*
 * Keeps the GUI-side state of on-demand scans in one static model and exchanges envelopes with the
 * on-demand station. An incoming envelope with a long enough payload first refreshes the cached
 * response, scan type, scheduled flag and header text. Its station status then selects how
 * progress, counters and paths are reset or updated and which event is raised. The outgoing
 * requests (start, stop and default quick scan) are static and address their envelopes to the
 * on-demand station. StartScan clears the cached response, and a Stoped status empties the paths
 * that StartScan requires.
 */
using ElreRo.Comunication;
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Entities;
using ElreRo.Common.Comunication.Response;

using ElreRo.Language;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;
using ElreRo.Common.Extensions;

namespace ElreRo.Controllers
{
    class OndemandControler : BaseEnvelopeControler<OndemandControler>, IControler
    {
        /// <summary>
        /// Holds the last response received; StartScan sets it to null, and the handlers read it
        /// instead of the envelope.
        /// </summary>
        public static OnDemandResponse OnDemandResponse = new OnDemandResponse();
        /// <summary>
        /// Shared scan state that every handler and request in this class reads or writes;
        /// notifications start enabled.
        /// </summary>
        public static OnDemandModel Model = new OnDemandModel {EnableNotification = true};

        /// <summary>
        /// These status events carry null arguments. Starting, Stoppping and Stoped are raised on
        /// the receiving thread, and Started is raised on a thread-pool task.
        /// </summary>
        public static event EventHandler OnDemandStartingReceived;

        public static event EventHandler OnDemandStartedReceived;

        public static event EventHandler OnDemandStopppingReceived;

        public static event EventHandler OnDemandStopedReceived;

        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            // The status is stored before any branch, so it changes even when the payload is
            // missing or too short.
            StationStatus = envelope.StationStatus;
           
            // Payloads of 20 characters or fewer are not deserialized, so the previous response,
            // scan type and header text stay in place.
            if (!string.IsNullOrEmpty(envelope.SerializedData) && envelope.SerializedData.Length > 20)
            {
                var response = envelope.GetData<OnDemandResponse>();
                if (response != null)
                {
                    OnDemandResponse = response;
                    Model.Scheduled = OnDemandResponse.ScheduledScan;
                    Model.ScanType = OnDemandResponse.ScanType;
                    SetHeaderDescriptiopnText();
                }
            }
            
            // Starting zeroes progress again after its handler runs. Stoped zeroes progress and
            // clears Paths, so StartScan sends nothing until paths are added again. Other statuses
            // are ignored.
            switch(StationStatus)
            {
                case StationStatus.Starting:
                    HandleStartingEnvelope(envelope);
                    Model.Progress = 0;
                    break;
                case StationStatus.Started:                   
                    HandleStartedEnvelope(envelope);
                    break;
                case StationStatus.Stoppping:
                    OnDemandStopppingReceived?.Invoke(this, null);                    
                    break;
                case StationStatus.Stoped:
                    OnDemandStopedReceived?.Invoke(this, null);
                    Model.Progress = 0;
                    Model.Paths.Clear();
                    break;
            }
        }

        private void HandleStartedEnvelope(Envelope envelope)
        {
            // Counters are copied only while a response is cached. After StartScan nulls it, a
            // Started envelope without a usable payload only raises the event.
            if(OnDemandResponse != null)
            {
                Model.UpdateInfo4Panel = string.Empty;
                Model.UpdateInfo = OnDemandResponse == null ? Model.UpdateInfo : string.Empty;
                var progressValue = OnDemandResponse.Progres.GetValueOrDefault();

                // Progress only moves forward, except that a drop from above 95 to below 2 is
                // taken as a new pass: 97 followed by 1 gives 1, while 50 followed by 40 keeps 50.
                if (Model.Progress < progressValue || (Model.Progress > 95 && progressValue < 2))
                {
                    Model.Progress = progressValue;
                }

                Model.ScanDuration = OnDemandResponse?.Duration ?? TimeSpan.Zero;
                Model.ItemsScaned = OnDemandResponse?.ItemsScaned ?? Model.ItemsScaned;
                Model.ItemsInfected = OnDemandResponse?.ItemsInfected ?? Model.ItemsInfected;
                Model.SuspicousItems = OnDemandResponse?.SuspicousItems ?? Model.SuspicousItems;

                // When the infected count is at least the suspicious count, the suspicious items
                // are subtracted: 5 infected and 2 suspicious show 3 infected. Otherwise the
                // reported count is kept.
                if (Model.ItemsInfected >= Model.SuspicousItems)
                {
                    Model.ItemsInfected = Model.ItemsInfected - Model.SuspicousItems;
                }
            }
           
            // The event is raised through Task.Run, so handlers run on a thread-pool thread and
            // this method returns without waiting for them.
            Task.Run(() => { OnDemandStartedReceived?.Invoke(this, null); });
        }

        private void HandleStartingEnvelope(Envelope envelope)
        {
            Model.Progress = 0;
            Model.UpdateInfo = Resources.StartingEngine;
            Model.UpdateInfo4Panel = string.Empty;
            OnDemandStartingReceived?.Invoke(this, null);
        }

        public static void SendDefaultQuickScanModel(int retry = 0)
        {
            Task.Run(() =>
            {
                TryCatch.Exec(() =>
                {
                    try
                    {
                        // Builds a separate model rather than using the shared Model, so a default
                        // quick scan leaves the shared scan state untouched.
                        var model = new OnDemandModel
                        {
                            ScanType = OndemandScanType.Quick,
                            UserName = WindowsIdentity.GetCurrent().Name
                        };

                        model.AddPaths();

                        var envelope = new Envelope
                        {
                            Sender = Station.Gui,
                            Receiver = Station.OnDemand,
                            Type = MessageType.QuickScanData
                        };


                        envelope.SetData(model);

                        
                        GUIServiceClient.SendEnvelope( envelope);
                    }
                    catch(Exception ex)
                    {
                        // Each failure waits 100 ms and schedules the whole send again on a new
                        // task with retry plus one. Up to 11 attempts are made before the wrapped
                        // exception is thrown.
                        if (retry < 10)
                        {
                            Task.Delay(100).Wait();
                            SendDefaultQuickScanModel(++retry);
                        }
                        else
                            throw new ApplicationException("OndemandControler.SendDefaultQuickScanModel failed(retried 10 times)", ex);
                    }
                });
            });
        }

        public static void StopScan()
        {
            AppCenterHelper.TrackEvent(Common.TrackEvent.OnDemandCancel);
            GUIServiceClient.SendEnvelope(new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.OnDemand,
                Type = MessageType.StopRequest

            });
        }

        public static void StartScan()
        {
            // With no paths, nothing is sent and the model is left unchanged.
            if (!Model.Paths.Any())
            {
                return;
            }

            Model.UpdateInfo = Resources.InstallingUpdates;
            Model.UpdateInfo4Panel = Model.UpdateInfo;
            Model.Progress = 0;
            Model.UserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;

            var envelope = new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.OnDemand,
                Type = MessageType.StartRequest
            };

            // Cleared before sending, so HandleStartedEnvelope does not copy counters from a
            // previous scan's response.
            OnDemandResponse = null;

            envelope.SetData(Model);
            GUIServiceClient.SendEnvelope(envelope);
            Model.StartDate = DateTime.Now;
        }

        /// <summary>
        /// Picks the cancel prompt from the counts. No findings give the plain question, and both
        /// kinds give a message with both numbers. Otherwise the one-sided message is used: 3
        /// infected and 0 suspicious give the only-malware text with 3. The initial text remains
        /// only when no branch matches.
        /// </summary>
        public static string GetStopScanTitle()
        {
            var message = Resources.CancelDefinitionsUpdate;

            if (Model.ItemsInfected == 0 && Model.SuspicousItems == 0)
            {
                message = Resources.AreYouSureYouWantToCancelThisScan;
            }
            else if (Model.ItemsInfected > 0 && Model.SuspicousItems > 0  )
            {
                message = string.Format(Resources.AreYouSureYouWantToCancelThisScanMalwareFound, Model.ItemsInfected, Model.SuspicousItems);

            }
            else if (Model.ItemsInfected > 0)
            {
                message = string.Format(Resources.AreYouSureYouWantToCancelThisScanOnlyMalwareFound, Model.ItemsInfected);
            }
            else if (Model.SuspicousItems > 0)
            {
                message = string.Format(Resources.AreYouSureYouWantToCancelThisScanOnlySuspiciosFound, Model.SuspicousItems);
            }

            return message;
        }

        /// <summary>
        /// Other scan types leave the header texts as they were. A quick scan counts as the first
        /// one when the history model's last scan duration is zero or less, and that title gets no
        /// trailing dots.
        /// </summary>
        public static void SetHeaderDescriptiopnText()
        {

            switch (Model.ScanType)
            {
                case OndemandScanType.Custom:
                    Model.ScanHeaderText = Resources.CustomScanInProgress + ( Model.Scheduled ? Resources.Scheduled: "" ) + "...";
                    Model.ScanHeaderDescription = Resources.CustomScanDescription;
                    break;
                case OndemandScanType.Full:
                    Model.ScanHeaderText = Resources.FullSystemScanInProgress + (Model.Scheduled ? Resources.Scheduled : "") + "...";
                    Model.ScanHeaderDescription = Resources.FullSystemScanDescription;
                    break;
                case OndemandScanType.Quick:
                    if (DataBaseControler.HistoryModel.DurationLastScan.TotalMilliseconds > 0)
                    {
                        Model.ScanHeaderText = Resources.QuickScanInProgress + (Model.Scheduled ? Resources.Scheduled : "") + "...";
                        Model.ScanHeaderDescription = Resources.QuickScanDescription;
                    }
                    else
                    {
                        Model.ScanHeaderText = Resources.FirstQuickScanTitle + (Model.Scheduled ? Resources.Scheduled : "");
                        Model.ScanHeaderDescription = Resources.FirstQuickScanDescription;
                    }
                    break;
            }
        }
    }    
}

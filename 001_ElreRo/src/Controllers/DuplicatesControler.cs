/*
 * Runs the duplicate finder station from the GUI. StartScan sends the chosen folders, and
 * ReceivedEnvelopeInner stores each envelope's status, sends Progress, Info and RemoveResponse
 * payloads to their handlers, then runs HandleGenericEnvelope as the aFinaly callback. The shared
 * Model holds root files, each with a Duplicates list whose Checked entries are the ones to
 * delete. Deletions, confirmed by the finder or done locally in DeleteSelectedFiles, prune those
 * lists, drop roots left with fewer than two entries and push the freed bytes to the database
 * history.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Requests;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Comunication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElreRo.Controllers
{
    internal class DuplicatesControler : BaseEnvelopeControler<DuplicatesControler>, IControler
    {
        public static event EventHandler InfoReceived;

        public static event EventHandler EnvelopeReceived;

        public static event EventHandler ProgressReceived;

        public static event EventHandler RemoveResponseReceived;

        /// <summary>
        /// Holds the last Progress or RemoveResponse payload, replaced on each such envelope.
        /// </summary>
        public static DuplicatesResponse DuplicatesResponse = new ();
        /// <summary>
        /// Holds the raw Info result; it is copied into Model.Files only at Finishing.
        /// </summary>
        public static HashSet<CcFile> Duplicates = new();
        /// <summary>
        /// Progress only rises in HandleProgressEnvelope, so StartScan resets it to 0 before a new
        /// scan.
        /// </summary>
        public static DuplicatesFinderModel Model =
            new()
            {
                EnableNotification = true, Progress = 0.1f,
            };


        public override void ReceivedEnvelopeInner(Envelope envelope)
        {

            // An envelope with empty SerializedData only updates StationStatus and goes straight
            // to HandleGenericEnvelope.
            TryCatch.Exec(() =>
            {
                StationStatus = envelope.StationStatus;
                if (string.IsNullOrEmpty(envelope.SerializedData))
                    return;

                switch (envelope.Type)
                {

                    case MessageType.Progress:
                        HandleProgressEnvelope(envelope);
                        break;

                    case MessageType.RemoveResponse:
                        HandleRemoveResponseEnvelope(envelope);
                        break;

                    case MessageType.Info:
                        HandleInfoEnvelope(envelope);
                        break;

                }
            }, aFinaly: () => HandleGenericEnvelope(envelope));
        }


        /// <summary>
        /// Runs for every envelope, including ones with no payload, after the handler for its type.
        /// </summary>
        private void HandleGenericEnvelope(Envelope envelope)
        {
            if (StationStatus == StationStatus.Stoped)
            {
                // This runs on every envelope received while Stoped, so the event may be tracked
                // more than once per scan.
                AppCenterHelper.TrackEvent(Common.TrackEvent.DuplicatesFinished);

                // Completion is set here rather than by a dedicated message: Progress becomes 100
                // and HaveResults follows whatever Model.Files holds at that moment.
                Model.Progress = 100f;
                Model.HaveResults = Model.Files.Any();
            }


            EnvelopeReceived?.Invoke(this, null);
        }


        private void HandleRemoveResponseEnvelope(Envelope envelope)
        {
            DuplicatesResponse = envelope.GetData<DuplicatesResponse>();

            // Delete size calculations.
            long deleteSize = 0;
            DuplicatesResponse
                .RemovedPaths
                .ForEach(r =>
                {
                    // Finds the first root whose Duplicates hold a Checked entry with this path,
                    // then that entry itself; a path with no such entry is skipped and adds
                    // nothing.
                    CcFile ccf = Model
                        .Files
                        .FirstOrDefault(f => f
                            .Duplicates
                            .Any(d =>
                                d.Checked == true &&
                                d.FullPath == r));

                    CcFile cf = ccf?.Duplicates
                        .FirstOrDefault(f => f.Checked == true && f.FullPath == r);

                    if (cf != null)
                    {
                        deleteSize += cf.FileSize;
                        // This can leave a root with one entry, which the RemoveWhere below then
                        // drops: three entries with two deleted leave one, so the root goes.
                        ccf.Duplicates.Remove(cf);
                    }
                });

            // Remember the size savings for later.
            RegisterDuplicatesDelete(deleteSize);

            // Remove roots that has no duplicates
            Model.Files.RemoveWhere(f => f.Duplicates.Count() < 2);

            RemoveResponseReceived?.Invoke(this, null);
        }

        private void HandleProgressEnvelope(Envelope envelope)
        {
            DuplicatesResponse = envelope.GetData<DuplicatesResponse>();

            // The larger value wins whatever the StationStatus, so a report of 0.3 after 0.4
            // leaves 0.4.
            Model.Progress = DuplicatesResponse.Progress > Model.Progress
                ? DuplicatesResponse.Progress
                : Model.Progress;
            Model.CurrentFile = DuplicatesResponse.CurrentFile;

            ProgressReceived?.Invoke(this, null);
        }

        private void HandleInfoEnvelope(Envelope envelope)
        {
            
            Duplicates = envelope.GetData<HashSet<CcFile>>();

            // Only the Info envelope that arrives at Finishing replaces the results; earlier ones
            // update Duplicates alone.
            if (StationStatus == StationStatus.Finishing)
            {
                Model.Files.Clear();
                Model.Files.UnionWith(Duplicates.OrderBy(f => f.FullPath));
            }
            
            InfoReceived?.Invoke(this, null);
        }


        public static void StopScan()
        {
            AppCenterHelper.TrackEvent(Common.TrackEvent.DuplicatesCancel);

            Comunication.GUIServiceClient.SendEnvelope(new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.DuplicateFinder,
                Type = MessageType.StopRequest
            });
        }

        public static void StartScan()
        {
            Envelope envelope = new ()
            {
                Sender = Station.Gui,
                Receiver = Station.DuplicateFinder,
                Type = MessageType.StartRequest
            };

            // Reguest.
            DuplicatesRequest request = new ()
            {
                Paths = Model.Folders.Select(f => f.Path).ToHashSet()
            };
            envelope.SetData(request);

            Comunication.GUIServiceClient.SendEnvelope(envelope);
            // Set locally after sending; the next envelope's status overwrites it.
            DuplicatesControler.StationStatus = StationStatus.Starting;
            Model.Progress = 0;

            AppCenterHelper.TrackEvent(Common.TrackEvent.DuplicatesStart,
                new Dictionary<string, string>
                {
                    { "PathsCount", $"{Model.Folders.Count()}" }
                });
        }

        /// <summary>
        /// Adds to DuplicatesDeleted and pushes the whole history object to the database station,
        /// even for a size of 0.
        /// </summary>
        private static void RegisterDuplicatesDelete(long deleteSize)
        {
            UpdateControler.EngineInfoModel.History.DuplicatesDeleted += deleteSize;

            Envelope envelope = new()
            {
                Sender = Station.Gui,
                Receiver = Station.Database,
                Type = MessageType.PushHistory
            };

            envelope.SetData(UpdateControler.EngineInfoModel.History);

            GUIServiceClient
                .SendEnvelope(envelope);
        }

        public static void DeleteSelectedFiles()
        {
            try
            {
                // Collects the Checked entries from all roots into one set, so entries that
                // compare equal collapse into one.
                HashSet<CcFile> files = Model
                    .Files
                    .SelectMany(f => f.Duplicates.Where(d => d.Checked == true))
                    .ToHashSet();

                long deleteSize = 0;

                // Null entries and empty paths are skipped here and in the check below, so they
                // never add to the size.
                files
                    .ForEach(f1 =>
                    {
                        if (f1 != null && !string.IsNullOrEmpty(f1.FullPath))
                            FileExtension.DeleteFile(f1.FullPath);
                    });

                HashSet<CcFile> failedFiles = new();

                // A file still on disk after the delete attempt counts as failed and keeps its
                // place in the model; only vanished files add their FileSize.
                files
                    .ForEach(f =>
                    {
                        if (f != null && !string.IsNullOrEmpty(f.FullPath))
                        {
                            if (File.Exists(f.FullPath))
                                failedFiles.Add(f);
                            else
                                deleteSize += f.FileSize;
                        }
                    });

                files.RemoveWhere(f => failedFiles.Contains(f));

                files
                    .ForEach(r =>
                    {
                        // Each deleted entry is removed from the first root that holds it as a
                        // Checked entry, compared with ==.
                        if (r != null)
                        {
                            CcFile ccf =
                                Model
                                    .Files
                                    .FirstOrDefault(f =>
                                        f != null && f.Duplicates.Any(d => d.Checked && d == r));

                            if (ccf != null)
                            {
                                CcFile cf = ccf
                                    .Duplicates.FirstOrDefault(f => f != null && f.Checked && f == r);

                                if (cf != null)
                                    ccf.Duplicates.Remove(cf);
                            }
                        }
                    });

                RegisterDuplicatesDelete(deleteSize);
                // Drops roots left with fewer than two entries, as HandleRemoveResponseEnvelope
                // does.
                Model.Files.RemoveWhere(f => f.Duplicates.Count() < 2);
            }
            catch (Exception ex)
            {
                // Any exception skips the remaining steps, so files may be gone from disk while
                // the model and history stay unchanged. The exception is reported and not
                // rethrown.
                AppCenterHelper.TrackError("DuplicatesControler.DeleteSelectedFiles failed", ex);
            }
            // Raised whether or not the deletion succeeded, with a null sender.
            RemoveResponseReceived?.Invoke(null, null);
        }
    }
}

/*
 * Links the GUI and the big-files finder station. StartScan sends the chosen folders and the size
 * threshold. ReceivedEnvelopeInner then stores each envelope's station status and sends Progress,
 * Info and RemoveResponse payloads to handlers that update the shared static BigFilesModel. Found
 * files reach the model only when an Info envelope arrives with the status Stoped. Deletions
 * confirmed by the finder, or done locally in RemoveFiles, drop the files from the model and push
 * the freed bytes to the database history, with a static event after each step.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Requests;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Comunication;
using ElreRo.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace ElreRo.Controllers
{
    internal class BigFilesControler : BaseEnvelopeControler<BigFilesControler>, IControler
    {


        /// <summary>
        /// Holds the last Progress or RemoveResponse payload, replaced whole on each such envelope.
        /// </summary>
        public static BigFileResponse BigFileResponse = new BigFileResponse();
        /// <summary>
        /// Holds the latest Info result, deduplicated by path; the model's Files set is filled from
        /// it only after the scan has stopped.
        /// </summary>
        public static HashSet<CcFile> BigFiles = new HashSet<CcFile>();
        /// <summary>
        /// BigFile is sent as BigSize in StartScan. Progress only rises in HandleProgressEnvelope,
        /// so StartScan resets it to 0.
        /// </summary>
        public static BigFilesModel BigFilesModel =
            new()
            {
                EnableNotification = true, BigFile = 100000000L, Progress = 0.1f,
            };

        public static event EventHandler ProgressReceived;

        public static event EventHandler RemoveResponseReceived;

        public static event EventHandler InfoReceived;

        public static event EventHandler EnvelopeReceived;

        /// <summary>
        /// Status is stored before the payload check, so an envelope with empty SerializedData
        /// still updates StationStatus and raises EnvelopeReceived through the aFinaly callback,
        /// but reaches no handler.
        /// </summary>
        public override void ReceivedEnvelopeInner(Envelope envelope)
        {
            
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
            }, aFinaly: () => EnvelopeReceived?.Invoke(this, null));
        }

        private void HandleInfoEnvelope(Envelope envelope)
        {
            // Sorting by size first means DistinctBy, which keeps the first entry per FullPath,
            // keeps the largest size: entries /a of 10 and /a of 5 leave one /a of 10.
            BigFiles = envelope
                .GetData<HashSet<CcFile>>()
                .OrderByDescending(f => f.FileSize)
                .ToList()
                .DistinctBy(f => f.FullPath)
                .ToHashSet();


            // Results go into the model only once the finder reports Stoped; earlier Info
            // envelopes refresh BigFiles alone.
            if (StationStatus == StationStatus.Stoped)
            {
                BigFilesModel.Progress = 100f;
                BigFilesModel.Files.Clear();
                BigFilesModel.Files.UnionWith(BigFiles);
                // HaveResults is false when the finished scan found nothing.
                BigFilesModel.HaveResults = BigFilesModel.Files.Any();

                AppCenterHelper.TrackEvent(Common.TrackEvent.BigFilesFinished);
            }

            InfoReceived?.Invoke(this, null);
        }


        private void HandleRemoveResponseEnvelope(Envelope envelope)
        {
            BigFileResponse = envelope.GetData<BigFileResponse>();

            // Delete size calculations.
            long deleteSize = 0;
            // A path counts only if it matches a model file that is also Selected; other paths are
            // skipped and add nothing to the size.
            BigFileResponse
                .RemovedPaths
                .ForEach(r =>
                {
                    CcFile cf = BigFilesModel
                        .Files
                        .FirstOrDefault(mf => mf.Selected == true && mf.FullPath == r);

                    if (cf != null)
                    {
                        deleteSize += cf.FileSize;
                        BigFilesModel.Files.Remove(cf);
                    }
                });

            // Remember the size savings for later.
            RegisterBigFilesDelete(deleteSize);

            RemoveResponseReceived?.Invoke(this, null);
        }

        private void HandleProgressEnvelope(Envelope envelope)
        {
            BigFileResponse = envelope.GetData<BigFileResponse>();

            // Progress is taken only while Started, and the larger value wins: with the model at
            // 0.4, a report of 0.3 leaves 0.4. ProgressReceived fires either way.
            if (StationStatus == StationStatus.Started)
            {
                BigFilesModel.Progress = BigFileResponse.Progress > BigFilesModel.Progress 
                    ? BigFileResponse.Progress
                    : BigFilesModel.Progress;
                BigFilesModel.BigFileCurrentFile = BigFileResponse.CurrentFile;
            }

            ProgressReceived?.Invoke(this, null);
        }


        public static void StopScan()
        {
            AppCenterHelper.TrackEvent(Common.TrackEvent.BigFilesCancel);

            Comunication.GUIServiceClient.SendEnvelope(new Envelope
            {
                Sender = Station.Gui,
                Receiver = Station.BigFilesFinder,
                Type = MessageType.StopRequest
            });
        }

        public static void StartScan()
        {
            Envelope envelope = new()
            {
                Sender = Station.Gui,
                Receiver = Station.BigFilesFinder,
                Type = MessageType.StartRequest
            };

            // Reguest.
            BigFileFinderRequest request = new()
            {
                BigSize = BigFilesModel.BigFile,
                Paths = BigFilesModel.Folders.Select(f => f.Path).ToHashSet()
            };
            envelope.SetData(request);

            GUIServiceClient.SendEnvelope(envelope);
            // Set locally after sending; the next envelope from the finder overwrites it with its
            // own status.
            BigFilesControler.StationStatus = StationStatus.Starting;
            BigFilesModel.Progress = 0;


            AppCenterHelper.TrackEvent(Common.TrackEvent.BigFilesStart,
                new Dictionary<string, string>
                {
                    { "PathsCount", $"{BigFilesModel.Folders.Count()}" }
                });
        }

        /// <summary>
        /// Adds the freed bytes to the shared history total and pushes the whole history object to
        /// the database station, even when the size is 0.
        /// </summary>
        public static void RegisterBigFilesDelete(long deleteSize)
        {
            UpdateControler.EngineInfoModel.History.BigFilesDeleted += deleteSize;

            Envelope enPush = new()
            {
                Sender = Station.Gui,
                Receiver = Station.Database,
                Type = MessageType.PushHistory
            };

            enPush.SetData(UpdateControler.EngineInfoModel.History);

            GUIServiceClient
                .SendEnvelope(enPush);
        }

        public static void LetUserAddFolderToInspect()
        {
            // A null or empty path returns without touching the folder list.
            string path = FolderSelector.Get();

            if (string.IsNullOrEmpty(path))
                return;

            BigFilesModel.Folders.Add(new() { Path = path });
        }

        /// <summary>
        /// Deletes locally rather than through the finder: each file is deleted, then checked on
        /// disk, and only files that are gone count toward the size and leave the model. The
        /// caller's set is changed too, losing the files that still exist, and the event is raised
        /// with a null sender.
        /// </summary>
        public static void RemoveFiles(HashSet<CcFile> files)
        {
            long deleteSize = 0;

            files.ForEach(f => FileExtension.DeleteFile(f.FullPath));

            HashSet<CcFile> failedFiles = new();

            // Check for files left out.
            files
                .ForEach(f =>
                {
                    if (File.Exists(f.FullPath))
                        failedFiles.Add(f);
                    else
                        deleteSize += f.FileSize;
                });

            files.RemoveWhere(f => failedFiles.Contains(f));
            BigFilesModel.Files.RemoveWhere(f => files.Contains(f));

            // Remember the size savings for later.
            RegisterBigFilesDelete(deleteSize);
            RemoveResponseReceived?.Invoke(null, null);
        }
    }
}

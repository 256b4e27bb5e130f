/*
 * Stands in for the service's work. Scans, big-file searches and duplicate searches each run as
 * one cancellable background job per station, tracked in _jobs and ended by Stop, and they report
 * progress through Send no more than once every 250 ms. A file counts as infected only if it is at
 * most 4096 bytes, not whitelisted, and holds the test string. Real-time protection puts
 * FileSystemWatchers on the protected paths and moves hits into a quarantine folder indexed by
 * list.json, always under _quarantineLock. Scheduled scans, pause timers and definition updates
 * are driven by the saved settings.
 */
using ElreRo.Common;
using ElreRo.Common.CCDB;
using ElreRo.Common.CCDB.Model;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Comunication.Requests;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Encryptors;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElreRo.Stubs
{
    public partial class ElreRoService
    {
        // Split so that this source file is not itself taken for the test file.
        const string TestString = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        readonly Dictionary<Station, CancellationTokenSource> _jobs = new Dictionary<Station, CancellationTokenSource>();
        readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
        readonly object _quarantineLock = new object();
        StationStatus _update = StationStatus.Stoped;
        bool _updateStopped, _realTimeOn;
        /// <summary>
        /// The real-time station runs from the start; the window starts it again when it reports it down.
        /// </summary>
        bool _realTimeStation = true;
        List<string> _quickScanPaths;
        Timer _pauseEnd;

        static string QuarantineFolder => Path.Combine(Constants.BasePath, "Quarantine");
        static string QuarantineList => Path.Combine(QuarantineFolder, "list.json");
        static string DefinitionsList => Path.Combine(Constants.BasePath, "updates", "files.json");

        /// <summary>
        /// One job per station at a time, on a worker; Stop cancels it.
        /// </summary>
        void Run(Station station, Action<CancellationToken> work)
        {
            var cancel = new CancellationTokenSource();
            lock (_jobs)
            {
                if (_jobs.ContainsKey(station)) return;
                _jobs[station] = cancel;
            }
            Task.Run(() =>
            {
                Guard(() => work(cancel.Token));
                lock (_jobs) _jobs.Remove(station);
            });
        }

        bool Stop(Station station)
        {
            lock (_jobs)
            {
                if (!_jobs.TryGetValue(station, out var job)) return false;
                job.Cancel();
                return true;
            }
        }

        static bool Due(Stopwatch clock)
        {
            if (clock.ElapsedMilliseconds < 250) return false;
            clock.Restart();
            return true;
        }

        /// <summary>
        /// The files under the given files and folders; unreadable folders and links are skipped.
        /// </summary>
        static List<string> Walk(IEnumerable<string> paths, CancellationToken cancel)
        {
            var files = new List<string>();
            var folders = new Stack<string>(paths.Where(Directory.Exists));
            files.AddRange(paths.Where(File.Exists));
            while (folders.Count > 0 && !cancel.IsCancellationRequested)
            {
                try
                {
                    var folder = folders.Pop();
                    files.AddRange(Directory.GetFiles(folder));
                    Directory.GetDirectories(folder).Where(d => !new DirectoryInfo(d).Attributes.HasFlag(FileAttributes.ReparsePoint)).ToList().ForEach(folders.Push);
                }
                catch (Exception) { }
            }
            return files.Distinct().ToList();
        }

        /// <summary>
        /// A file holding the test string is infected, unless whitelisted.
        /// </summary>
        static ScanedItem Check(string file, long id)
        {
            try
            {
                if (new FileInfo(file).Length > 4096 || Db.IsWhiteListed(file, false) || !File.ReadAllText(file).Contains(TestString)) return null;
            }
            catch (Exception) { return null; }
            return new ScanedItem
            {
                Id = id, Path = file, MainPath = file, ThreatName = "EICAR-Test-File", ThreatType = ThreatType.Malware,
                Type = TypeType.File, Status = StatusType.Infected, EngineStatus = StatusType.Infected, Selected = true
            };
        }

        void Scan(OnDemandModel model, bool scheduled) => Run(Station.OnDemand, cancel =>
        {
            var start = DateTime.Now;
            var clock = Stopwatch.StartNew();
            var sent = Stopwatch.StartNew();
            var response = new OnDemandResponse { ScanType = model.ScanType, ScheduledScan = scheduled, InfectedFiles = new HashSet<ScanedItem>(), Progres = 0 };
            Send(Station.OnDemand, MessageType.Info, StationStatus.Starting);
            var files = Walk(model.Paths, cancel);
            foreach (var file in files.TakeWhile(_ => !cancel.IsCancellationRequested))
            {
                var item = Check(file, response.InfectedFiles.Count + 1);
                if (item != null) response.InfectedFiles.Add(item);
                response.ItemsInfected = response.InfectedFiles.Count;
                response.ItemsScaned++;
                response.CurrentFile = file;
                response.Progres = (float)(100 * response.ItemsScaned / files.Count);
                response.Duration = clock.Elapsed;
                if (Due(sent)) Send(Station.OnDemand, MessageType.Progress, StationStatus.Started, response);
            }
            response.Duration = clock.Elapsed;
            if (!cancel.IsCancellationRequested) response.Progres = 100;
            Send(Station.OnDemand, MessageType.Progress, StationStatus.Started, response);

            var last = Db.GetHistory();
            Db.UpdateOnDemandResults(response.InfectedFiles);
            Db.UpdateHistory(new HistoryModel
            {
                ScanDate = start, ScanType = model.ScanType, Paths = model.Paths, ScheduledScan = scheduled, DurationLastScan = response.Duration,
                ScannedOnLastScan = (long)response.ItemsScaned, ThreatsFound = response.InfectedFiles.Count, ThreatsOnLastScan = response.InfectedFiles,
                TotalThreatsFound = last.TotalThreatsFound + response.InfectedFiles.Count, SystemScanDate = model.ScanType == OndemandScanType.Full ? start : last.SystemScanDate,
                BigFilesDeleted = last.BigFilesDeleted, DuplicatesDeleted = last.DuplicatesDeleted,
            });
            Send(Station.OnDemand, MessageType.Info, StationStatus.Stoppping, response);
            Send(Station.OnDemand, MessageType.Info, StationStatus.Stoped, response);
        });

        /// <summary>
        /// Runs the saved scheduled scan once its start has come, then moves its start on.
        /// </summary>
        void Scheduled()
        {
            if (!_started) return;
            var settings = Settings().Clone();
            var plan = settings.ScheduledScan;
            if (!settings.ScheduledScanEnabled || plan.Frequency == ScheduledScanFrequency.Never || plan.StartDate > DateTime.Now || plan.LastScanDate >= plan.StartDate) return;
            lock (_jobs) if (_jobs.ContainsKey(Station.OnDemand)) return;
            plan.LastScanDate = DateTime.Now;
            plan.SetNextStartDate();
            Db.SaveSettings(settings);
            SendSettings();

            var scan = plan.Clone();
            if (scan.ScanType == OndemandScanType.Quick && _quickScanPaths != null) scan.Paths = _quickScanPaths;
            else scan.AddPaths();
            Scan(scan, true);
        }

        /// <summary>
        /// Watches while the real-time station runs and real-time scanning is on and not paused;
        /// a pause with an end resumes then.
        /// </summary>
        void ApplyRealTime()
        {
            var settings = Settings();
            var till = settings.RealTimePausedTill;
            _pauseEnd?.Dispose();
            if (till > DateTime.Now && till < DateTime.Now.AddDays(40))
            {
                _pauseEnd = new Timer(_ => Guard(ApplyRealTime), null, till.Value - DateTime.Now + TimeSpan.FromSeconds(1), Timeout.InfiniteTimeSpan);
            }
            RealTime(_realTimeStation && settings.RealTimeScanEnabled && !(till > DateTime.Now));
        }

        void RealTime(bool on)
        {
            lock (_watchers)
            {
                _watchers.ForEach(w => w.Dispose());
                _watchers.Clear();
                foreach (var path in on ? Settings().ProtectedPaths.Where(Directory.Exists) : new string[0])
                {
                    var watcher = new FileSystemWatcher(path) { IncludeSubdirectories = true };
                    watcher.Created += Watched;
                    watcher.Changed += Watched;
                    watcher.EnableRaisingEvents = true;
                    _watchers.Add(watcher);
                }
                _realTimeOn = on;
            }
            RealTimeInfo();
        }

        /// <summary>
        /// The settings reply is always followed by the real-time state: a reply that changes a
        /// checkbox locks the window's real-time switches until that state comes.
        /// </summary>
        void SendSettings()
        {
            Send(Station.Database, MessageType.Settings, StationStatus.Stoped, Settings());
            RealTimeInfo();
        }

        void RealTimeInfo()
        {
            var settings = Settings();
            Send(Station.RealTime, MessageType.Info, _realTimeStation ? StationStatus.Started : StationStatus.Stoped,
                new RealTimeResponse { Started = _realTimeOn, Initialized = true, Arw = settings.AntiRansomwareEnabled, RealtimeChangeHash = settings.RealTimeScanChangeHash });
        }

        /// <summary>
        /// A new or changed file holding the test string goes to quarantine.
        /// </summary>
        void Watched(object sender, FileSystemEventArgs e) => Guard(() =>
        {
            var item = Check(e.FullPath, DateTime.Now.Ticks);
            if (item == null) return;
            lock (_quarantineLock)
            {
                if (!File.Exists(item.Path)) return;
                Quarantine(item);
            }
            Send(Station.RealTime, MessageType.Infection, StationStatus.Started, item);
            QuarantineInfo();
        });

        static HashSet<QuarFile> Quarantined() =>
            File.Exists(QuarantineList) ? File.ReadAllText(QuarantineList).JsonDeserialize<HashSet<QuarFile>>() : new HashSet<QuarFile>();

        void QuarantineInfo()
        {
            lock (_quarantineLock) Send(Station.Quarantine, MessageType.Info, StationStatus.Started, Quarantined());
        }

        /// <summary>
        /// Moves the threat's file into the quarantine folder, stored under its id.
        /// </summary>
        static void Quarantine(ScanedItem threat)
        {
            var file = new QuarFile
            {
                Id = Guid.NewGuid().ToString("N"), Path = threat.Path, ThreatName = threat.ThreatName, QuarantineDate = DateTime.Now,
                FileSize = new FileInfo(threat.Path).Length, Hash = EncryptorHelper.GetFile256Hash(threat.Path)
            };
            Directory.CreateDirectory(QuarantineFolder);
            File.Copy(threat.Path, Path.Combine(QuarantineFolder, file.Id));
            File.Delete(threat.Path);
            var list = Quarantined();
            list.Add(file);
            File.WriteAllText(QuarantineList, list.JsonSerialize());
            threat.Status = StatusType.Quarantined;
            threat.Resolved = true;
        }

        /// <summary>
        /// Quarantines or deletes each selected unresolved threat and keeps the marked list as the
        /// last scan's results.
        /// </summary>
        void Disinfect(DisinfectionRequest request, bool quarantine)
        {
            lock (_quarantineLock)
            {
                foreach (var threat in request.Threats.Where(t => t.Selected && !t.Resolved))
                {
                    try
                    {
                        if (quarantine) Quarantine(threat);
                        else
                        {
                            File.Delete(threat.Path);
                            threat.Status = StatusType.Deleted;
                            threat.Resolved = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                        threat.Status = StatusType.Failed;
                        threat.QuarStatus = QuarStatus.QUAR_ERROR_IO;
                    }
                }
            }
            var history = Db.GetHistory();
            history.ThreatsOnLastScan = request.Threats.ToHashSet();
            Db.UpdateHistory(history);
            Db.UpdateOnDemandResults(history.ThreatsOnLastScan);
            QuarantineInfo();
            Send(Station.Database, MessageType.OnDemandResults, StationStatus.Stoped, Db.GetHistory());
        }

        /// <summary>
        /// extractTo null restores each file to its original path, empty deletes it, else copies it
        /// into that folder (the file stays quarantined).
        /// </summary>
        void Release(List<string> ids, string extractTo)
        {
            lock (_quarantineLock)
            {
                var list = Quarantined();
                foreach (var file in list.Where(q => ids.Contains(q.Id)).ToList())
                {
                    var stored = Path.Combine(QuarantineFolder, file.Id);
                    try
                    {
                        if (!string.IsNullOrEmpty(extractTo))
                        {
                            File.Copy(stored, Path.Combine(extractTo, Path.GetFileName(file.SweepedPath)), true);
                            continue;
                        }
                        if (extractTo == null)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(file.Path));
                            File.Copy(stored, file.Path, true);
                        }
                        File.Delete(stored);
                        list.Remove(file);
                    }
                    catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
                }
                File.WriteAllText(QuarantineList, list.JsonSerialize());
            }
            QuarantineInfo();
        }

        static CcFile Entry(FileInfo file)
        {
            var extension = " " + file.Extension.ToLowerInvariant() + " ";
            var type = " .jpg .jpeg .png .gif .bmp .tif .tiff .webp ".Contains(extension) ? TypeType.Image
                : extension == " .ico " ? TypeType.Icon
                : " .mp3 .wav .flac .ogg .wma .m4a ".Contains(extension) ? TypeType.Sound
                : " .mp4 .avi .mkv .mov .wmv .mpg .mpeg .webm ".Contains(extension) ? TypeType.Video : TypeType.Other;
            return new CcFile
            {
                Path = file.DirectoryName, FileName = file.Name, FileSize = file.Length, Type = type, TypeStr = type.Translate(),
                CreationTime = file.CreationTime, LastAccessTime = file.LastAccessTime, LastWriteTime = file.LastWriteTime
            };
        }

        static List<FileInfo> Infos(IEnumerable<string> files) =>
            files.Select(f => new FileInfo(f)).Where(f => { try { return f.Length >= 0; } catch (Exception) { return false; } }).ToList();

        void BigFiles(BigFileFinderRequest request) => Run(Station.BigFilesFinder, cancel =>
        {
            var sent = Stopwatch.StartNew();
            var response = new BigFileResponse();
            Send(Station.BigFilesFinder, MessageType.Progress, StationStatus.Started, response);
            var files = Infos(Walk(request.Paths, cancel));
            var found = new HashSet<CcFile>();
            for (var i = 0; i < files.Count && !cancel.IsCancellationRequested; i++)
            {
                if (files[i].Length >= request.BigSize) found.Add(Entry(files[i]));
                response.Progress = 100f * (i + 1) / files.Count;
                response.CurrentFile = files[i].FullName;
                if (Due(sent)) Send(Station.BigFilesFinder, MessageType.Progress, StationStatus.Started, response);
            }
            if (cancel.IsCancellationRequested) { Send(Station.BigFilesFinder, MessageType.Info, StationStatus.Stoped); return; }
            Send(Station.BigFilesFinder, MessageType.Info, StationStatus.Stoped, found);
            Send(Station.BigFilesFinder, MessageType.Info, StationStatus.Maintain, found);
        });

        /// <summary>
        /// Groups files of equal size and SHA-256; each group's first copy carries all copies.
        /// </summary>
        void Duplicates(DuplicatesRequest request) => Run(Station.DuplicateFinder, cancel =>
        {
            var sent = Stopwatch.StartNew();
            var response = new DuplicatesResponse();
            Send(Station.DuplicateFinder, MessageType.Progress, StationStatus.Started, response);
            var candidates = Infos(Walk(request.Paths, cancel)).Where(f => f.Length > 0).GroupBy(f => f.Length).Where(g => g.Count() > 1).SelectMany(g => g).ToList();
            var hashes = new List<(FileInfo File, string Hash)>();
            for (var i = 0; i < candidates.Count && !cancel.IsCancellationRequested; i++)
            {
                try { hashes.Add((candidates[i], EncryptorHelper.GetFile256Hash(candidates[i].FullName))); }
                catch (Exception) { }
                response.Progress = 100f * (i + 1) / candidates.Count;
                response.CurrentFile = candidates[i].FullName;
                if (Due(sent)) Send(Station.DuplicateFinder, MessageType.Progress, StationStatus.Started, response);
            }
            if (cancel.IsCancellationRequested) { Send(Station.DuplicateFinder, MessageType.Info, StationStatus.Stoped); return; }
            var groups = hashes.GroupBy(h => (h.File.Length, h.Hash)).Where(g => g.Count() > 1).Select(g =>
            {
                var root = Entry(g.First().File);
                root.Duplicates = g.Select(h => Entry(h.File)).ToHashSet();
                return root;
            }).ToHashSet();
            Send(Station.DuplicateFinder, MessageType.Info, StationStatus.Finishing, groups);
            Send(Station.DuplicateFinder, MessageType.Info, StationStatus.EnvelopeReceived, groups);
            Send(Station.DuplicateFinder, MessageType.Empty, StationStatus.Stoped, "{}");
            Send(Station.DuplicateFinder, MessageType.Empty, StationStatus.WaitingForEnvelope, "{}");
        });

        /// <summary>
        /// The stored definition lists stand for the engine: their version, date and count.
        /// </summary>
        static EngineInfoResponse EngineInfo()
        {
            var lists = TryCatch.Exec(() => File.Exists(DefinitionsList) ? File.ReadAllText(DefinitionsList).JsonDeserialize<FilesModel>() : null, ex => null);
            var engine = lists == null ? new EngineInfoModel() : new EngineInfoModel
            {
                Path = Path.GetDirectoryName(DefinitionsList), Version = $"{lists.version}", UpdatetimeUnix = lists.date, UpdateTime = lists.date.ConvertToDate(),
                SignaturesCount = (uint)lists.files.Count, TotalSignatures = (uint)lists.files.Count, UpdateFileDate = File.GetLastWriteTimeUtc(DefinitionsList)
            };
            return new EngineInfoResponse { EngineInfo = engine, History = Db.GetHistory(), LastOnDemandResults = Db.GetOnDemandResults() };
        }

        void UpdateDefinitions()
        {
            if (_update == StationStatus.Started) return;
            _update = StationStatus.Started;
            _updateStopped = false;
            Task.Run(() =>
            {
                try
                {
                    string Lists() => File.Exists(DefinitionsList) ? File.ReadAllText(DefinitionsList) : "";
                    var before = Lists();
                    Send(Station.Update, MessageType.Progress, StationStatus.Started, new UpdateProgressResponse { Total = 1 });
                    new Updater().Update();
                    var updated = Lists() != before;
                    if (updated && !_updateStopped)
                    {
                        Send(Station.Update, MessageType.Progress, StationStatus.Started, new UpdateProgressResponse { Total = 1, Downloaded = 1 });
                        Send(Station.Update, MessageType.InstallingUpdates, StationStatus.Started);
                    }
                    var result = updated ? MessageType.UpdateFinished
                        : string.IsNullOrEmpty(new WebClient().GetString(Constants.DefinitionsWebUrl + "/files.json")) ? MessageType.InternetConnectionLost : MessageType.UpdateNotAvailable;
                    _update = StationStatus.Stoped;
                    if (!_updateStopped) Send(Station.Update, result, StationStatus.Stoped, updated ? EngineInfo() : null);
                    // With lists stored the window passes over a lost connection; a scan waiting on the update starts on this.
                    if (!_updateStopped && result == MessageType.InternetConnectionLost && EngineInfo().EngineInfo.SignaturesCount != 0) Send(Station.Update, MessageType.UpdateNotAvailable, StationStatus.Stoped);
                }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
                finally { _update = StationStatus.Stoped; }
            });
        }
    }
}

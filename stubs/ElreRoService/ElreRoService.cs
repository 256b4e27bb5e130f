// Stand-in for the background service the window (001_ElreRo) talks to, which is not in this code.
// A TCP server on Constants.ServiceAddress ("host:port"): each message is one Envelope as a line of
// JSON (the library's Serializer), every reply goes to all connected windows from the station that
// answers. It does the simple real work through the library's classes: settings, history and
// whitelist in DbClient; definition lists by the CCDB Updater; app update by WebClient; scans that
// report a file holding the standard anti-malware test string (EICAR) as infected; a quarantine
// folder under BasePath; real-time watching of the protected folders; big and duplicate files.
// There is no engine, no browser or drive watching, and no PC restart.
// Usage: mono ElreRoService.exe [address=ServiceAddress setting] [data folder=BasePath setting]
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Comunication.Requests;
using ElreRo.Common.Database;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Common.Helpers;
using ElreRo.Common.SystemInfo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WebClient = ElreRo.Common.WebClient;

namespace ElreRo.Stubs
{
    public partial class ElreRoService : IDisposable
    {
        readonly TcpListener _listener;
        readonly List<StreamWriter> _clients = new List<StreamWriter>();
        readonly Timer _scheduler;
        bool _started;

        /// <summary>
        /// "host:port". The data folder (Constants.BasePath) is read at the first message.
        /// </summary>
        public ElreRoService(string address) : this(new IPEndPoint(Dns.GetHostAddresses(address.Substring(0, address.LastIndexOf(':')))[0], int.Parse(address.Substring(address.LastIndexOf(':') + 1)))) { }

        /// <summary>
        /// On 127.0.0.1; port 0 takes a free port, see Port.
        /// </summary>
        public ElreRoService(int port) : this(new IPEndPoint(IPAddress.Loopback, port)) { }

        ElreRoService(IPEndPoint endPoint)
        {
            _listener = new TcpListener(endPoint);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            _scheduler = new Timer(_ => Guard(Scheduled), null, 30000, 30000);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Read(client)) { IsBackground = true }.Start();
            }
        }

        void Read(TcpClient client)
        {
            var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            lock (_clients) _clients.Add(writer);
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    if (line.Length > 0) Guard(() => Handle(line.JsonDeserialize<Envelope>()));
                }
            }
            catch (Exception) { }
            finally
            {
                lock (_clients) _clients.Remove(writer);
                client.Close();
            }
        }

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>
        /// A string is sent as it is (JSON), anything else serialized.
        /// </summary>
        void Send(Station sender, MessageType type, StationStatus status, object data = null)
        {
            var line = new Envelope { Sender = sender, Receiver = Station.Gui, Type = type, StationStatus = status, SerializedData = data as string ?? data?.JsonSerialize() }.JsonSerialize();
            lock (_clients)
            {
                foreach (var client in _clients.ToList())
                {
                    try { client.WriteLine(line); }
                    catch (Exception) { _clients.Remove(client); }
                }
            }
        }

        static DbClient Db => DbClient.Instance;

        void Handle(Envelope e)
        {
            Console.WriteLine($"{e.Receiver} {e.Type}");
            lock (_listener)
            {
                if (!_started)
                {
                    _started = true;
                    Directory.CreateDirectory(Constants.BasePath);
                    ApplyRealTime();
                }
            }

            switch ((e.Receiver, e.Type))
            {
                case (Station.Hub, MessageType.Info):
                    Console.WriteLine($"Window process {e.GetData<GuiInfo>()?.GuiProcessId}");
                    Send(Station.Hub, MessageType.ServiceStarted, StationStatus.Started);
                    Send(Station.Database, MessageType.HistoryGet, StationStatus.Stoped, Db.GetHistoryList());
                    RealTimeInfo();
                    WebInfo();
                    Send(Station.RemovableDisk, MessageType.Info, StationStatus.Stoped);
                    break;
                case (Station.Hub, MessageType.UiStoping): Console.WriteLine("Window left"); break;
                case (Station.Hub, MessageType.RESTART_PC): Console.WriteLine("PC restart asked for (a stand-in restarts nothing)"); break;

                case (Station.Database, MessageType.Settings):
                    var settings = e.GetData<SettingsModel>();
                    if (settings != null)
                    {
                        var old = Db.GetSettings();
                        Db.SaveSettings(settings);
                        if (old.RtChange(Db.GetSettings()) != RtChangeType.NoChange) ApplyRealTime();
                        if (old.WebChange(Db.GetSettings()) != WebChangeType.NoChange) WebInfo();
                    }
                    SendSettings();
                    break;
                case (Station.Database, MessageType.OnDemandResults):
                    var history = e.GetData<HistoryModel>();
                    if (history != null)
                    {
                        Db.UpdateHistory(history);
                        Db.UpdateOnDemandResults(history.ThreatsOnLastScan);
                    }
                    Send(Station.Database, MessageType.OnDemandResults, StationStatus.Stoped, Db.GetHistory());
                    break;
                case (Station.Database, MessageType.HistoryGet): Send(Station.Database, MessageType.HistoryGet, StationStatus.Stoped, Db.GetHistoryList()); break;
                case (Station.Database, MessageType.PushHistory): Db.UpdateHistory(e.GetData<HistoryModel>()); break;

                case (Station.Update, MessageType.EngineInfo): Send(Station.Update, MessageType.EngineInfo, _update, EngineInfo()); break;
                case (Station.Update, MessageType.StartUpdate): UpdateDefinitions(); break;
                case (Station.Update, MessageType.StopUpdate):
                    _updateStopped = true;
                    _update = StationStatus.Stoped;
                    Send(Station.Update, MessageType.UpdateNotAvailable, StationStatus.Stoped);
                    break;

                case (Station.OnDemand, MessageType.QuickScanData): _quickScanPaths = e.GetData<OnDemandModel>()?.Paths; break;
                case (Station.OnDemand, MessageType.StartRequest): Scan(e.GetData<OnDemandModel>(), false); break;
                case (Station.OnDemand, MessageType.StopRequest):
                    if (!Stop(Station.OnDemand)) Send(Station.OnDemand, MessageType.Info, StationStatus.Stoped);
                    break;

                case (Station.Quarantine, MessageType.StartUpdate): QuarantineInfo(); break;
                case (Station.Quarantine, MessageType.QuarantineAdd):
                case (Station.Quarantine, MessageType.RemoveRequest): Disinfect(e.GetData<DisinfectionRequest>(), e.Type == MessageType.QuarantineAdd); break;
                case (Station.Quarantine, MessageType.QuarantineRestore): Release(e.GetData<List<string>>(), null); break;
                case (Station.Quarantine, MessageType.QuarantineDelete): Release(e.GetData<List<string>>(), ""); break;
                case (Station.Quarantine, MessageType.QuarantineExtract):
                    var extract = e.GetData<QuarantineRequest>();
                    Release(extract.IdsToExtarct.ToList(), extract.ExtractTo);
                    break;

                case (Station.WhiteList, MessageType.StartUpdate): WhiteListInfo(); break;
                case (Station.WhiteList, MessageType.WhiteListAdd): Db.AddToWhiteList(e.GetData<HashSet<WhiteListItem>>()); WhiteListInfo(); break;
                case (Station.WhiteList, MessageType.WhiteListRemove): Db.RemoveFromWhiteList(e.GetData<HashSet<WhiteListItem>>()); WhiteListInfo(); break;

                case (Station.RealTime, MessageType.StartRequest): _realTimeStation = true; ApplyRealTime(); break;
                case (Station.RealTime, MessageType.StopRequest): _realTimeStation = false; ApplyRealTime(); break;

                case (Station.BigFilesFinder, MessageType.StartRequest): BigFiles(e.GetData<BigFileFinderRequest>()); break;
                case (Station.DuplicateFinder, MessageType.StartRequest): Duplicates(e.GetData<DuplicatesRequest>()); break;
                case (Station.BigFilesFinder, MessageType.StopRequest):
                case (Station.DuplicateFinder, MessageType.StopRequest):
                    Stop(e.Receiver);
                    Send(e.Receiver, MessageType.Info, StationStatus.Stoped);
                    break;

                case (Station.AppUpdate, MessageType.UpdateAvailable):
                    var offered = TryCatch.Exec<AppUpdateModel>(() => new WebClient().GetAppUpdateInfo().JsonDeserialize<AppUpdateEnvelopeModel>()?.Update, ex => null);
                    var running = SystemData.GetAppVersion();
                    Send(Station.AppUpdate, MessageType.UpdateAvailable, StationStatus.Stoped,
                        offered != null && VersionComparrer.Compare(offered.Version, running) ? offered : new AppUpdateModel { Version = running });
                    break;
                case (Station.AppUpdate, MessageType.StartUpdate):
                    var update = e.GetData<AppUpdateModel>();
                    new WebClient().DownloadAppUpdate(update.UrlCCSetup, percent => Send(Station.AppUpdate, MessageType.Progress, StationStatus.Started, percent / 100f),
                        () => Send(Station.AppUpdate, MessageType.Info, StationStatus.Stoped), update.SavePath);
                    break;
            }
        }

        /// <summary>
        /// The stored settings, with SDK marked so that the window takes them as ready (there is no
        /// engine whose key would go there).
        /// </summary>
        static SettingsModel Settings()
        {
            if (!Db.GetSettings().IsReady())
            {
                var settings = Db.GetSettings().Clone();
                settings.SDK = "stand-in";
                Db.SaveSettings(settings);
            }
            return Db.GetSettings();
        }

        void WhiteListInfo() => Send(Station.WhiteList, MessageType.Info, StationStatus.Started, Db.GetWhiteList());

        /// <summary>
        /// Web protection is reported as on or off as set; nothing watches browsers.
        /// </summary>
        void WebInfo() => Send(Station.Web, MessageType.Started, Settings().WebProtectionEnabled ? StationStatus.Started : StationStatus.Stoped, "{}");

        public void Dispose()
        {
            _listener.Stop();
            _scheduler.Dispose();
            _pauseEnd?.Dispose();
            lock (_jobs) _jobs.Values.ToList().ForEach(j => j.Cancel());
            lock (_watchers) _watchers.ForEach(w => w.Dispose());
            lock (_clients) _clients.ForEach(c => c.Dispose());
        }

        static void Main(string[] args)
        {
            if (args.Length > 1)
            {
                Constants.BasePath = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            }
            using (var service = new ElreRoService(args.Length > 0 ? args[0] : Constants.ServiceAddress))
            {
                Console.WriteLine($"Background service stand-in on port {service.Port}, data folder {Constants.BasePath}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

/*
 * Integration tests that drive the GUI's static controllers the way the window does, against an
 * in-process service and web server on loopback. ServiceFixture is created once for the class. It
 * starts both servers on ports the OS picks, points the global Constants at them, starts the
 * controllers and waits until the database controller is ready. Each test sends requests through a
 * controller, then uses WaitFor to poll the controllers' shared static state until the expected
 * event or value appears. Controllers and Constants are static, so state and most event handlers
 * carry over from test to test.
 */
using ElreRo.Common;
using ElreRo.Common.Comunication;
using ElreRo.Common.Comunication.Requests;
using ElreRo.Common.Database;
using ElreRo.Common.Entities;
using ElreRo.Common.Extensions;
using ElreRo.Comunication;
using ElreRo.Controllers;
using ElreRo.Stubs;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ElreRo.Tests
{
    /// <summary>
    /// The service stand-in and the web services stand-in on free loopback ports, and the window's
    /// controllers started as MainWinControler starts them.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// This is a fresh temporary base path, kept so PointAtThisMachine can restore it.
        /// </summary>
        public readonly string BasePath = TempBasePath.Create();
        /// <summary>
        /// The web server serves this folder, and tests drop update and definition files into it.
        /// </summary>
        public readonly string Www = TempBasePath.NewFolder();
        public readonly WebServices Web;
        /// <summary>
        /// It is not readonly because the restart test disposes it and stores the replacement here,
        /// so Dispose ends the live instance.
        /// </summary>
        public ElreRoService Service;

        public ServiceFixture()
        {
            // Port 0 lets the OS pick a free port, which is read back through Port.
            Web = new WebServices(0, Www);
            Service = new ElreRoService(0);
            // The service address is set before the controllers start so they talk to this
            // service.
            Constants.ServiceAddress = $"127.0.0.1:{Service.Port}";
            PointAtThisMachine();
            MainWinControler.StartControlers();
            // This blocks for up to WaitFor's 30 seconds. A fixture that never becomes ready fails
            // every test in the class.
            ServiceTests.WaitFor(() => DataBaseControler.IsReady);
        }

        /// <summary>
        /// It sets the static Constants the library reads. It is public because every test
        /// constructor calls it again, since other test classes point the same Constants at their
        /// own server.
        /// </summary>
        public void PointAtThisMachine()
        {
            Constants.BasePath = BasePath;
            Constants.ServicesWebUrl = $"http://127.0.0.1:{Web.Port}";
            Constants.DefinitionsWebUrl = Constants.ServicesWebUrl + "/ccdb";
            // Definitions must verify against WebServicesTests.Key, which Publish signs with by
            // default.
            Constants.SignaturePubKey = WebServicesTests.Key.PublicKey;
        }

        public void Dispose()
        {
            Service.Dispose();
            Web.Dispose();
        }
    }

    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// The scanner is expected to flag a file with this content as a threat, so each such file
        /// counts as one infection in the asserts below.
        /// </summary>
        const string TestString = @"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        readonly ServiceFixture _fixture;

        public ServiceTests(ServiceFixture fixture)
        {
            _fixture = fixture;
            // This re-points Constants in case another test class has redirected them since the
            // fixture started.
            fixture.PointAtThisMachine();
        }

        /// <summary>
        /// It polls every 50 ms and fails with 'timed out' after 30 seconds. The condition is
        /// checked before the first sleep, so one that is already true returns at once.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Creates a new temporary folder holding the named text files and returns its path.
        /// </summary>
        static string Folder(params (string Name, string Text)[] files)
        {
            var folder = TempBasePath.NewFolder();
            foreach (var file in files)
            {
                File.WriteAllText(Path.Combine(folder, file.Name), file.Text);
            }
            return folder;
        }

        [Fact]
        public void SettingsAreSavedAndTheStoredOnesComeBack()
        {
            // The model with ScheduledScanEnabled true is saved first. The wait requires both the
            // SettingsReceived event and the value stored in the database.
            var received = 0;
            DataBaseControler.SettingsReceived += (s, e) => received++;
            DataBaseControler.SettingsModel.ScheduledScanEnabled = true;
            DataBaseControler.RequestSettings(DataBaseControler.SettingsModel);
            WaitFor(() => received > 0 && DbClient.Instance.GetSettings().ScheduledScanEnabled);

            // The local copy is then set to false, and RequestSettings without an argument fetches
            // the stored settings, which must turn it back to true.
            DataBaseControler.SettingsModel.ScheduledScanEnabled = false;
            DataBaseControler.RequestSettings();
            WaitFor(() => DataBaseControler.SettingsModel.ScheduledScanEnabled);
        }

        /// <summary>
        /// Runs a custom on-demand scan of one folder and blocks until the controller reports that
        /// it stopped. The handler is removed afterwards so later scans don't set this closure's
        /// flag.
        /// </summary>
        void Scan(string folder)
        {
            var stopped = false;
            EventHandler onStopped = (s, e) => stopped = true;
            OndemandControler.OnDemandStopedReceived += onStopped;
            OndemandControler.Model.ScanType = Common.Comunication.Enums.OndemandScanType.Custom;
            OndemandControler.Model.Paths = new List<string> { folder };
            OndemandControler.StartScan();
            WaitFor(() => stopped);
            OndemandControler.OnDemandStopedReceived -= onStopped;
        }

        [Fact]
        public void AScanCountsTheFilesAndTheInfectedOne()
        {
            // Three files are scanned and only bad.com is infected.
            Scan(Folder(("bad.com", TestString), ("a.txt", "clean"), ("b.txt", "also clean")));

            Assert.Equal(3, OndemandControler.Model.ItemsScaned);
            Assert.Equal(1, OndemandControler.Model.ItemsInfected);
        }

        [Fact]
        public void FoundThreatsAreQuarantinedThenRestoredExtractedAndDeleted()
        {
            var folder = Folder(("one.com", TestString), ("two.com", TestString));
            Scan(folder);
            // Loading the history fills ThreatsOnLastScan, which Desinfect acts on.
            DataBaseControler.RequestHistory(null);
            WaitFor(() => DataBaseControler.HistoryModel.ThreatsOnLastScan.Count == 2);

            // Quarantining moves both files away, so the folder must end up empty.
            QuarantineControler.Desinfect(MessageType.QuarantineAdd);
            WaitFor(() => QuarantineControler.QuarFiles.Count(q => q.Path.StartsWith(folder)) == 2);
            Assert.Empty(Directory.GetFiles(folder));

            // Only one.com is checked, so RestoreSelected puts back just that file.
            QuarantineControler.QuarFiles.ForEach(q => q.Checked = q.Path.EndsWith("one.com"));
            QuarantineControler.RestoreSelected();
            WaitFor(() => File.Exists(Path.Combine(folder, "one.com")));

            var extractTo = TempBasePath.NewFolder();
            var two = QuarantineControler.QuarFiles.Single(q => q.Path.EndsWith("two.com"));
            // Extraction is sent straight to the quarantine station, and two.com is expected to
            // appear under its own name in extractTo.
            var extract = new Envelope { Sender = Station.Gui, Receiver = Station.Quarantine, Type = MessageType.QuarantineExtract };
            extract.SetData(new QuarantineRequest { ExtractTo = extractTo, IdsToExtarct = new HashSet<string> { two.Id } });
            GUIServiceClient.SendEnvelope(extract);
            WaitFor(() => File.Exists(Path.Combine(extractTo, "two.com")));

            // Deleting two.com removes it from the quarantine list and must not bring it back into
            // the folder.
            QuarantineControler.QuarFiles.ForEach(q => q.Checked = q.Id == two.Id);
            QuarantineControler.DeleteSelected();
            WaitFor(() => !QuarantineControler.QuarFiles.Any(q => q.Path.StartsWith(folder)));
            Assert.False(File.Exists(Path.Combine(folder, "two.com")));

            // Results holding a null threat still arrive, without it.
            var results = new Envelope { Sender = Station.Database, Receiver = Station.Gui, Type = MessageType.OnDemandResults };
            results.SetData(new HistoryModel { ScannedOnLastScan = 5, ThreatsOnLastScan = { null, new ScanedItem { Path = Path.Combine(folder, "one.com") } } });
            // The envelope is handed to the controller directly, without the service, so the
            // asserts can follow it at once.
            DataBaseControler.Instance.ReceivedEnvelope(results);
            Assert.Equal(5, DataBaseControler.HistoryModel.ScannedOnLastScan);
            Assert.Single(DataBaseControler.HistoryModel.ThreatsOnLastScan);
        }

        [Fact]
        public void WhitelistAddAndRemove()
        {
            // A quarantined threat is whitelisted and then removed again. The last assert checks
            // the database as well as the controller's list.
            var folder = Folder(("three.com", TestString));
            Scan(folder);
            DataBaseControler.RequestHistory(null);
            WaitFor(() => DataBaseControler.HistoryModel.ThreatsOnLastScan.Any(t => t.Path.StartsWith(folder)));
            QuarantineControler.Desinfect(MessageType.QuarantineAdd);
            WaitFor(() => QuarantineControler.QuarFiles.Any(q => q.Path.StartsWith(folder)));

            QuarantineControler.QuarFiles.ForEach(q => q.Checked = q.Path.StartsWith(folder));
            QuarantineControler.WhiteListSelected();
            WaitFor(() => WhitelistControler.WhiteList.Any(w => w.Path.StartsWith(folder)));

            WhitelistControler.WhiteList.ForEach(w => w.Checked = w.Path.StartsWith(folder));
            WhitelistControler.RemoveSelected();
            WaitFor(() => !WhitelistControler.WhiteList.Any(w => w.Path.StartsWith(folder)));
            Assert.DoesNotContain(DbClient.Instance.GetWhiteList(), w => w.Path.StartsWith(folder));
        }

        [Fact]
        public void BigFilesAndDuplicatesAreFoundAndTheSelectedDeleted()
        {
            var folder = Folder(("big.bin", new string('x', 5000)), ("small.txt", "x"), ("copy1.txt", "same"), ("copy2.txt", "same"));
            BigFilesControler.BigFilesModel.Folders = new HashSet<Folder> { new Folder { Path = folder } };
            // BigFile is the size threshold: the 5000-byte big.bin is over 1000, the other files
            // are not.
            BigFilesControler.BigFilesModel.BigFile = 1000;
            BigFilesControler.StartScan();
            WaitFor(() => BigFilesControler.BigFilesModel.Files.Any(f => f.FullPath.StartsWith(folder)));
            Assert.Equal(new[] { "big.bin" }, BigFilesControler.BigFilesModel.Files.Select(f => f.FileName));

            // One counter collects remove responses from both controllers, so it reads 1 after the
            // big-file removal and 2 after the duplicate removal.
            var answers = 0;
            BigFilesControler.RemoveResponseReceived += (s, e) => answers++;
            DuplicatesControler.RemoveResponseReceived += (s, e) => answers++;
            // These asserts do not wait, so the removal and its response are expected before
            // RemoveFiles returns.
            BigFilesControler.RemoveFiles(BigFilesControler.BigFilesModel.Files.ToHashSet());
            Assert.False(File.Exists(Path.Combine(folder, "big.bin")));
            Assert.Equal(1, answers);

            // big.bin is gone by now. copy1.txt and copy2.txt share content and form the only
            // group, while small.txt has no twin.
            DuplicatesControler.Model.Folders = new HashSet<Folder> { new Folder { Path = folder } };
            DuplicatesControler.StartScan();
            WaitFor(() => DuplicatesControler.Model.HaveResults);
            var group = Assert.Single(DuplicatesControler.Model.Files);
            Assert.Equal(new[] { "copy1.txt", "copy2.txt" }, group.Duplicates.Select(d => d.FileName).OrderBy(n => n));

            // Only copy2.txt is checked, so its twin must survive.
            group.Duplicates.ForEach(d => d.Checked = d.FileName == "copy2.txt");
            DuplicatesControler.DeleteSelectedFiles();
            Assert.False(File.Exists(Path.Combine(folder, "copy2.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "copy1.txt")));
            Assert.Equal(2, answers);
        }

        [Fact]
        public void EngineInfoIsPolledAndADefinitionsUpdateRuns()
        {
            // Publishes definitions version 7, signed with the trusted key, under the path the
            // fixture's definitions URL points to.
            WebServicesTests.Publish(Path.Combine(_fixture.Www, "ccdb"), 7, "safe.exe");
            var polled = false;
            // The controllers poll engine info on their own, so the test just waits for the next
            // poll.
            UpdateControler.EngineInfoReceived += (s, e) => polled = true;
            WaitFor(() => polled);

            var finished = false;
            UpdateControler.UpdateFinishedReceived += (s, e) => finished = true;
            UpdateControler.StartUpdate();
            WaitFor(() => finished);
            Assert.Equal("7", UpdateControler.EngineInfoModel.EngineInfo.Version);
        }

        [Fact]
        public void AppUpdateIsOfferedWhenNewer()
        {
            Directory.CreateDirectory(Path.Combine(_fixture.Www, "app_update"));
            File.WriteAllText(Path.Combine(_fixture.Www, "app_update", "update.json"), new AppUpdateEnvelopeModel { Update = new AppUpdateModel { Version = "99.0.0.0" } }.JsonSerialize());
            var offered = false;
            AppUpdateControler.UpdateAvailableReceived += (s, e) => offered = true;

            AppUpdateControler.CheckForAppUpdate();

            WaitFor(() => offered);
            Assert.Equal("99.0.0.0", AppUpdateControler.AppUpdateModel.Version);
        }

        [Fact]
        public void RealTimeProtectionStopsStartsAndReportsADroppedThreat()
        {
            var folder = TempBasePath.NewFolder();
            // The protected folder must be stored before real-time protection restarts, so the
            // wait reads the database rather than the local model.
            DataBaseControler.SettingsModel.ProtectedPaths = new List<string> { folder };
            DataBaseControler.SettingsModel.RealTimeScanEnabled = true;
            DataBaseControler.RequestSettings(DataBaseControler.SettingsModel);
            WaitFor(() => DbClient.Instance.GetSettings().ProtectedPaths.Contains(folder));

            // It stops and then starts, and each step waits until the station status and the
            // response agree.
            RealTimeControler.RealTimeStartStop(false);
            WaitFor(() => RealTimeControler.StationStatus == StationStatus.Stoped && !RealTimeControler.RealTimeResponse.Started);
            RealTimeControler.RealTimeStartStop(true);
            WaitFor(() => RealTimeControler.StationStatus == StationStatus.Started && RealTimeControler.RealTimeResponse.Started);
            // A file written into the protected folder is expected to be reported without any scan
            // request.
            File.WriteAllText(Path.Combine(folder, "dropped.com"), TestString);
            WaitFor(() => RealTimeControler.ScanedItem.Path == Path.Combine(folder, "dropped.com"));
        }

        [Fact]
        public void TheServiceGoingAwayAndComingBackIsReported()
        {
            var stopped = false;
            var started = false;
            HubControler.ServiceStopedReceived += (s, e) => stopped = true;
            HubControler.ServiceStartedReceived += (s, e) => started = true;

            // Disposing the service must make the client notice and report it. The new service is
            // created at the same address so the client can reconnect.
            _fixture.Service.Dispose();
            WaitFor(() => stopped && !GUIServiceClient.Ready);
            _fixture.Service = new ElreRoService(Constants.ServiceAddress);
            WaitFor(() => started && GUIServiceClient.Ready);
        }
    }
}

/*
 * Unit tests for the shared model classes that need no running service. Each test builds a model
 * in memory, calls one method, and asserts on the state that results. They cover path handling and
 * rescheduling for on-demand scans, and parsing of the engine's '@@@@@'-separated scan and
 * quarantine lines and of its version file. They also cover how settings changes are ranked and
 * merged, validation, download speed, and JSON round trips. Only the version-file test writes to
 * disk, under a fresh temporary base path.
 */
using ElreRo.Common.Comunication.Enums;
using ElreRo.Common.Comunication.Response;
using ElreRo.Common.Entities;
using ElreRo.Common.Enums;
using ElreRo.Common.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Xunit;

namespace ElreRo.Tests
{
    public class ModelTests
    {
        [Fact]
        public void CustomScanDropsNestedPathsAndQuickScanStartsWithTheUserProfile()
        {
            // Paths are built with the platform separator so the nested-path check sees real
            // parent and child directories on any OS.
            var sep = Path.DirectorySeparatorChar;
            // The second path lies inside the first, so AddPaths is expected to drop it. The third
            // only shares the 'data' prefix and must be kept.
            var custom = new OnDemandModel { ScanType = OndemandScanType.Custom, Paths = new List<string> { $"{sep}data", $"{sep}data{sep}docs", $"{sep}data2" } };
            custom.AddPaths();
            Assert.Equal(new[] { $"{sep}data", $"{sep}data2" }, custom.Paths);

            // For a quick scan the test expects AddPaths to replace the caller's list, putting the
            // user profile first and discarding the custom entry.
            var quick = new OnDemandModel { ScanType = OndemandScanType.Quick, Paths = new List<string> { $"{sep}mine" } };
            quick.AddPaths();
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), quick.Paths[0]);
            Assert.DoesNotContain($"{sep}mine", quick.Paths);
        }

        [Fact]
        public void NextScheduledStartCountsFromTodayAndKeepsTheTimeOfDay()
        {
            // Weekly means today plus 7 days at the old time of day, 14:30, however far in the
            // past the old start lies.
            var scan = new OnDemandModel { Frequency = ScheduledScanFrequency.Weekly, StartDate = new DateTime(2020, 5, 1, 14, 30, 0) };
            scan.SetNextStartDate();
            Assert.Equal(DateTime.Today.AddDays(7).AddHours(14).AddMinutes(30), scan.StartDate);

            // A one-off scan has no next occurrence, so its start date is expected to stay as it
            // was.
            var once = new OnDemandModel { Frequency = ScheduledScanFrequency.Once, StartDate = new DateTime(2020, 5, 1, 14, 30, 0) };
            once.SetNextStartDate();
            Assert.Equal(new DateTime(2020, 5, 1, 14, 30, 0), once.StartDate);
        }

        [Fact]
        public void ParsesTheEnginesScanAndQuarantineLines()
        {
            // Splitting on '@@@@@' gives ten fields, two of them empty. The asserts expect the
            // folder and file-name fields to be joined into Path, and the '<6>' prefix to map to
            // PUP and be stripped along with the trailing ']'. The last field is expected to be
            // the scanner id.
            var item = ScanedItem.Parse("7@@@@@0@@@@@C:\\data\\@@@@@setup.exe@@@@@@@@@@3@@@@@0@@@@@<6>Bundler.Toolbar]@@@@@@@@@@12");
            Assert.Equal(7, item.Id);
            Assert.Equal(TypeType.File, item.Type);
            Assert.Equal("C:\\data\\setup.exe", item.Path);
            Assert.Equal(ThreatType.PUP, item.ThreatType);
            Assert.Equal("Bundler.Toolbar", item.ThreatName);
            Assert.Equal(StatusType.Issue, item.Status);
            Assert.Equal(12, item.ScannerId);
            // A line with too few fields, and one with a non-numeric id and an empty last field,
            // are expected to yield null rather than throw.
            Assert.Null(ScanedItem.Parse("7@@@@@0@@@@@too few"));
            Assert.Null(ScanedItem.Parse("x@@@@@0@@@@@a@@@@@b@@@@@@@@@@3@@@@@0@@@@@name@@@@@@@@@@"));

            // The path field carries the '\\?\' long-path prefix and a '=>' part naming the stored
            // copy, and SweepedPath is expected without both. 86400 seconds after the Unix epoch
            // is one day after it, compared in UTC so the local offset does not matter.
            var quarantined = QuarFile.Parse("q1@@@@@\\\\?\\C:\\bad.exe=>q1.bin@@@@@Trojan.X@@@@@@@@@@86400@@@@@1024@@@@@abc@@@@@");
            Assert.Equal("C:\\bad.exe", quarantined.SweepedPath);
            Assert.Equal(1024, quarantined.FileSize);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), quarantined.QuarantineDate.ToUniversalTime());
            // Two fields are too few for a quarantine line, so Parse returns null.
            Assert.Null(QuarFile.Parse("q1@@@@@only two"));
        }

        [Fact]
        public void ReadsTheEnginesVersionFile()
        {
            // The file sits in engine/data so that Path can be checked as the parent of that
            // folder.
            var folder = Path.Combine(TempBasePath.Create(), "engine", "data");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "version.txt");
            // Each line is 'key: value'. The line without a colon must be skipped, and the
            // repeated 'Signature number' must not override the first one, as the 12345 assert
            // shows.
            File.WriteAllLines(file, new[] { "Version: 2.5.1", "Signature number: 12345", "Update time GMT: 86400", "no colon here", "Signature number: 1" });

            var info = new EngineInfoModel(file);

            Assert.Equal("2.5.1", info.Version);
            Assert.Equal(12345u, info.SignaturesCount);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), info.UpdateTime.ToUniversalTime());
            Assert.Equal(Directory.GetParent(folder).FullName, info.Path);
            // Assert.Throws matches the exact type, so a missing file must surface as
            // ApplicationException itself.
            Assert.Throws<ApplicationException>(() => new EngineInfoModel(file + ".missing"));
        }

        [Fact]
        public void ClassifiesSettingsChangesFromStrongestToWeakest()
        {
            var stored = new SettingsModel();
            // Each case edits a clone, so stored stays at defaults and every comparison uses the
            // same baseline.
            SettingsModel Changed(Action<SettingsModel> change)
            {
                var copy = stored.Clone();
                change(copy);
                return copy;
            }

            // The result is the strongest change found. GameMode alone leaves real-time protection
            // untouched, DeepScan needs a simple update, and a pause date outranks that. An SDK
            // change forces a restart even when a pause is also set.
            Assert.Equal(RtChangeType.NoChange, stored.RtChange(Changed(s => s.GameMode = true)));
            Assert.Equal(RtChangeType.Simple, stored.RtChange(Changed(s => s.DeepScan = true)));
            Assert.Equal(RtChangeType.Pause, stored.RtChange(Changed(s => { s.DeepScan = true; s.RealTimePausedTill = DateTime.Now; })));
            Assert.Equal(RtChangeType.Restart, stored.RtChange(Changed(s => { s.SDK = "sdk"; s.RealTimePausedTill = DateTime.Now; })));
            // WebChange only looks at web protection: DeepScan leaves it alone, while toggling
            // WebProtectionEnabled restarts it.
            Assert.Equal(WebChangeType.NoChange, stored.WebChange(Changed(s => s.DeepScan = true)));
            Assert.Equal(WebChangeType.Restart, stored.WebChange(Changed(s => s.WebProtectionEnabled = true)));
        }

        [Fact]
        public void OnceReadyKeepsTheGuisOwnSettings()
        {
            var service = new SettingsModel { DeepScan = true, SDK = "sdk", ScheduledScanEnabled = true };
            var gui = new SettingsModel();
            // The first merge copies every value, DeepScan included.
            gui.SetValuesFrom(service);
            Assert.True(gui.DeepScan);

            var later = new SettingsModel { DeepScan = false, SDK = "sdk2", ScheduledScanEnabled = false };
            // Later merges keep the GUI's DeepScan, while SDK and ScheduledScanEnabled still
            // follow the incoming model.
            gui.SetValuesFrom(later);
            Assert.True(gui.DeepScan);
            Assert.Equal("sdk2", gui.SDK);
            Assert.False(gui.ScheduledScanEnabled);
        }

        [Fact]
        public void AFieldNotReadYetIsValidated()
        {
            // An empty string from the IDataErrorInfo indexer means no error, so a field that was
            // never set passes validation.
            Assert.Equal(string.Empty, ((IDataErrorInfo)new HistoryModel())[nameof(HistoryModel.ThreatsFound)]);
        }

        [Fact]
        public void DownloadSpeedIsBytesPerSecondSinceThePreviousReport()
        {
            // The first report has no predecessor, so its speed is 0. The sleep makes the second
            // report's elapsed time nonzero.
            var first = new UpdateProgressResponse(null, 2000, 500);
            Thread.Sleep(200);
            var second = new UpdateProgressResponse(first, 2000, 1000);

            Assert.Equal(0, first.Speed);
            // Progress is a percentage: 1000 of 2000 bytes gives 50.
            Assert.Equal(50, second.Progress);
            // Speed is the 500 new bytes divided by the seconds between the two reports' own
            // timestamps, about 2500 bytes per second after a 200 ms sleep. Using the timestamps
            // keeps the comparison exact.
            Assert.Equal(500 / (float)(second.DateTime - first.DateTime).TotalSeconds, second.Speed);
        }

        [Fact]
        public void JsonRoundTripKeepsTheModel()
        {
            // The '<2>' prefix in ThreatName is expected back as Adware, and Selected must survive
            // serialisation.
            var history = new HistoryModel { ScanDate = new DateTime(2026, 3, 4), ThreatsOnLastScan = new HashSet<ScanedItem> { new ScanedItem { ThreatName = "<2>Ads.Thing", Selected = true } } };

            var copy = history.JsonSerialize().JsonDeserialize<HistoryModel>();

            Assert.Equal(history.ScanDate, copy.ScanDate);
            var threat = Assert.Single(copy.ThreatsOnLastScan);
            Assert.Equal(ThreatType.Adware, threat.ThreatType);
            Assert.True(threat.Selected);

            var settings = new SettingsModel { RealTimeScanEnabled = true };
            // The hash is compared before and after the round trip, so serialising must not alter
            // anything it reflects.
            Assert.Equal(settings.RealTimeScanChangeHash, settings.JsonSerialize().JsonDeserialize<SettingsModel>().RealTimeScanChangeHash);
        }
    }
}

/*
 * Checks that DbClient's stored data survives into fresh instances. Each instance is built through
 * its non-public constructor by reflection, so it reads the files again as the service or window
 * does at start. The tests cover three cases: the files are encrypted on disk, a damaged main file
 * falls back to the backup, and files that cannot be read do not start the data over.
 */
using ElreRo.Common.Database;
using ElreRo.Common.Encryptors;
using ElreRo.Common.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ElreRo.Tests
{
    public class DbClientTests
    {
        // A new process-wide instance reads the files again, as the service or window does at start.
        private static DbClient NewInstance() => (DbClient)Activator.CreateInstance(typeof(DbClient), true);

        [Fact]
        public void KeepsItsDataEncryptedAcrossANewInstanceAndFallsBackToTheBackup()
        {
            var basePath = TempBasePath.Create();
            var db = NewInstance();
            var settings = new SettingsModel { DeepScan = true, SDK = "engine-sdk" };
            Assert.True(db.SaveSettings(settings));
            db.AddToWhiteList("/data/trusted.exe");
            var scanDate = new DateTime(2026, 1, 2, 3, 4, 5);
            db.UpdateHistory(new HistoryModel { ScanDate = scanDate });
            db.UpdateOnDemandResults(new HashSet<ScanedItem> { new ScanedItem { Path = "/data/bad.exe", ThreatName = "Test.Threat" } });

            // The main file must not hold the settings as plain text, yet the one-argument Decrypt
            // must read them back, so DbClient stores data under the default password.
            var stored = File.ReadAllText(basePath + "CcDb.db");
            Assert.DoesNotContain("engine-sdk", stored);
            Assert.Contains("engine-sdk", EncryptorHelper.Decrypt(stored));

            // Damaging the main file forces the next instance to recover settings, whitelist,
            // history and on-demand results from CcDb2.db.
            File.WriteAllText(basePath + "CcDb.db", "damaged");
            var reopened = NewInstance();
            Assert.True(reopened.GetSettings().DeepScan);
            Assert.Equal("engine-sdk", reopened.GetSettings().SDK);
            Assert.Contains(reopened.GetWhiteList(), w => w.Path == "/data/trusted.exe");
            Assert.Equal(scanDate, reopened.GetHistoryList().Single().ScanDate);
            Assert.Equal("Test.Threat", reopened.GetOnDemandResults().Single().ThreatName);

            // Files that can't be read at start, held by another process, are kept, not started over.
            using (new FileStream(basePath + "CcDb.db", FileMode.Open, FileAccess.Read, FileShare.None))
            using (new FileStream(basePath + "CcDb2.db", FileMode.Open, FileAccess.Read, FileShare.None))
            {
                NewInstance();
            }
            // Once the locks are released, a new instance must still see the saved SDK, so the
            // instance opened while the files were locked did not overwrite them with empty data.
            Assert.Equal("engine-sdk", NewInstance().GetSettings().SDK);
        }

        /// <summary>
        /// SaveSettings returns false when nothing differs from what is stored. Saving a model that
        /// lacks SDK keeps the stored SDK.
        /// </summary>
        [Fact]
        public void SavesSettingsOnlyWhenTheyChangeAndKeepsStoredKeysTheNewModelLacks()
        {
            TempBasePath.Create();
            var db = NewInstance();
            Assert.True(db.SaveSettings(new SettingsModel { SDK = "engine-sdk", ARW = "arw" }));

            var same = new SettingsModel();
            same.SetValuesFrom(db.GetSettings());
            // A model copied from the stored settings is equal to them, so nothing is written.
            Assert.False(db.SaveSettings(same));

            Assert.True(db.SaveSettings(new SettingsModel { GameMode = true }));
            Assert.Equal("engine-sdk", NewInstance().GetSettings().SDK);
        }

        /// <summary>
        /// The main file is damaged and the backup is encrypted under another password, so neither
        /// can be read. The instance starts with empty data and removes the backup.
        /// </summary>
        [Fact]
        public void StartsEmptyWhenNeitherFileCanBeRead()
        {
            var basePath = TempBasePath.Create();
            File.WriteAllText(basePath + "CcDb.db", "damaged");
            File.WriteAllText(basePath + "CcDb2.db", EncryptorHelper.Encrypt("{}", "another machine"));

            var db = NewInstance();

            Assert.Empty(db.GetWhiteList());
            Assert.False(File.Exists(basePath + "CcDb2.db"));
        }
    }
}

/*
 * Tests the runner's licence refusal, saving and loading configs by key, and the copy rules. Each
 * test gets a fresh temp root and points XDG_CONFIG_HOME at it, so the data path lands there. It
 * then saves a config with key pair whose source and target folders sit under that root. The
 * finished field records that SynchronizationFinished fired with this config as the sender.
 */
using System;
using System.IO;
using AASync.AASyncCore;
using Xunit;

namespace AASync.AASyncRunner.Tests {
    // One class: the data folder follows XDG_CONFIG_HOME, which is the whole process's.
    public class RunnerTests {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test has its own root and starts
        /// with an empty source folder.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory().FullName;
        private readonly SyncConfig config;
        private bool finished;

        public RunnerTests() {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            config = new SyncConfig { PairKey = "pair", SourcePath = root + "/source", TargetPath = root + "/target" };
            // LastLogPath is set before Save, so the stored config carries it and the load-back
            // test can compare it.
            config.ResetLastLogPath();
            config.Save();
            config.SynchronizationFinished += (aSender, aArgs) => finished = aSender == config;
        }

        private void writeFile(string aPath, string aText, int aDaysOld) {
            Directory.CreateDirectory(Path.GetDirectoryName(root + aPath));
            File.WriteAllText(root + aPath, aText);
            // aDaysOld moves the write time back, so a file written with 2 is older than one
            // written with 1. The copy test depends on these relative ages.
            File.SetLastWriteTimeUtc(root + aPath, DateTime.UtcNow.AddDays(-aDaysOld));
        }

        [Fact]
        public void RunSyncStopsAtTheLicenceAndLeavesTheConfig() {
            string saved = File.ReadAllText(SyncConfig.GetConfigFilePathForKey("pair"));
            new RunController().RunSync("pair");
            // RunSync is expected to write its refusal to the shared AASyncRunner.log and leave
            // the saved config text unchanged.
            Assert.Contains("Licensing Error: ", File.ReadAllText(AASyncGlobal.GetLogPath() + "AASyncRunner.log"));
            Assert.Equal(saved, File.ReadAllText(SyncConfig.GetConfigFilePathForKey("pair")));
        }

        [Fact]
        public void ConfigSavedByKeyLoadsBackAndUnknownKeyLoadsAsNull() {
            SyncConfig loaded = SyncConfig.LoadConfig(SyncConfig.GetConfigFilePathForKey("pair"));
            Assert.Equal(config.TargetPath, loaded.TargetPath);
            Assert.Equal(config.LastLogPath, loaded.LastLogPath);
            Assert.Null(SyncConfig.LoadConfig(SyncConfig.GetConfigFilePathForKey("unknown")));
        }

        [Fact]
        public void StartSyncCopiesNewAndChangedFilesOnly() {
            // new.txt has no target, so it is copied. The changed.txt source, one day old, beats
            // its two-day-old target. The same.txt source, two days old, loses to its one-day-old
            // target, which keeps its text.
            writeFile("/source/sub/new.txt", "new", 2);
            writeFile("/source/changed.txt", "changed", 1);
            writeFile("/target/changed.txt", "stale", 2);
            writeFile("/source/same.txt", "source", 2);
            writeFile("/target/same.txt", "target", 1);
            config.StartSync(true);
            Assert.True(finished);
            Assert.Equal("new", File.ReadAllText(root + "/target/sub/new.txt"));
            Assert.Equal("changed", File.ReadAllText(root + "/target/changed.txt"));
            Assert.Equal("target", File.ReadAllText(root + "/target/same.txt"));
            // Loading reads the file saved in runSync's finally block, so this checks that the
            // cleared flag reached the disk.
            Assert.False(SyncConfig.LoadConfig(SyncConfig.GetConfigFilePathForKey("pair")).isRunningInBackground);
        }

        [Fact]
        public void SyncWithoutItsSourceFolderStillFinishesAndLogsTheError() {
            // Nothing created the source folder, so enumerating it throws. runSync catches the
            // exception, logs Error and still raises the event.
            config.StartSync(true);
            Assert.True(finished);
            Assert.Contains("Error: ", File.ReadAllText(config.LastLogPath));
        }
    }
}

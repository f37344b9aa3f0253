/*
 * Stores one source/target folder pair as XML under Configs, named by its pair key, and runs a
 * one-way copy from source to target on a new thread. StartSync sets the running flag and saves
 * it. runSync copies files and appends to the log at LastLogPath. Then it clears the flag, saves
 * again and raises SynchronizationFinished. Call ResetLastLogPath before a sync: with LastLogPath
 * null the writer cannot open, and the run logs nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace AASync.AASyncCore {
    public delegate void SynchronizationFinishedEventHandler(Object sender, SynchronizationFinishedEventArgs e);

    public class SynchronizationFinishedEventArgs : EventArgs {
    }

    public class SyncConfig {
        #region saved members
        /// <summary>
        /// XmlSerializer writes these public fields. The event below is not serialized.
        /// </summary>
        public string PairKey;
        public string SyncConfigName;
        public string SourcePath;
        public string TargetPath;
        public DateTime LastSyncTime;
        public string LastLogPath;
        public bool isRunningInBackground;
        #endregion

        public event SynchronizationFinishedEventHandler SynchronizationFinished;

        public static string GetConfigFilePathForKey(string aPairKey) {
            return Path.Combine(AASyncGlobal.GetDataPath(), "Configs", aPairKey + ".xml");
        }

        public static SyncConfig LoadConfig(string aPath) {
            // A missing file and XML that fails to deserialize both return null, so callers test
            // for null rather than catch. Other I/O errors still throw.
            if (!File.Exists(aPath)) return null;
            try {
                using (FileStream stream = File.OpenRead(aPath)) {
                    return (SyncConfig)new XmlSerializer(typeof(SyncConfig)).Deserialize(stream);
                }
            } catch (InvalidOperationException) {
                return null;
            }
        }

        public void Save() {
            string path = GetConfigFilePathForKey(PairKey);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // FileMode.Create truncates an existing file, so each save replaces the whole config.
            using (FileStream stream = new FileStream(path, FileMode.Create)) {
                new XmlSerializer(typeof(SyncConfig)).Serialize(stream, this);
            }
        }

        public void ResetLastLogPath() {
            // The local timestamp goes down to milliseconds, so each reset names a new log file
            // for the pair.
            LastLogPath = AASyncGlobal.GetLogPath() + PairKey + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".log";
        }

        public void StartSync(bool aWait) {
            isRunningInBackground = true;
            Save();
            // A new Thread is a foreground thread by default, so the process waits for it. With
            // aWait false the call returns at once, and completion shows only through the event or
            // the saved flag.
            Thread syncThread = new Thread(runSync);
            syncThread.Start();
            if (aWait) syncThread.Join();
        }

        // Copies each file whose target is missing or older; deletes nothing.
        private void runSync() {
            StreamWriter log = null;
            try {
                log = new StreamWriter(LastLogPath, true);
                log.WriteLine(AASyncGlobal.CurrentApp + ": sync " + SyncConfigName + " [" + PairKey + "]");
                foreach (FileInfo source in new DirectoryInfo(SourcePath).EnumerateFiles("*", SearchOption.AllDirectories)) {
                    string target = Path.Combine(TargetPath, Path.GetRelativePath(SourcePath, source.FullName));
                    // Equal times skip the file too. For example, a source two days old is not
                    // copied onto a target one day old, but a source one day old replaces a target
                    // two days old.
                    if (File.Exists(target) && File.GetLastWriteTimeUtc(target) >= source.LastWriteTimeUtc) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    source.CopyTo(target, true);
                    log.WriteLine("Copied " + source.FullName + " to " + target);
                }
            } catch (Exception ex) {
                if (log != null) log.WriteLine("Error: " + ex.Message);
            } finally {
                if (log != null) log.Close();
                isRunningInBackground = false;
                Save();
                if (SynchronizationFinished != null) SynchronizationFinished(this, new SynchronizationFinishedEventArgs());
            }
        }
    }
}

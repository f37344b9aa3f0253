/*
 * Runs one configured sync to completion and logs its start and end to a runner log file. RunSync
 * checks the license, loads the config for a pair key, and stops if that config is already running
 * in the background. It then stamps and saves the start time, subscribes to the finished event and
 * starts the sync. A static flag is polled until the finished handler logs the duration and sets
 * that flag.
 */
using System;
using AASync.AASyncCore;
using System.IO;
using System.Threading;

namespace AASync.AASyncRunner {
    public class RunController {
        #region private members
        /// <summary>
        /// Static and only ever set to true, so after one run finishes, any later RunSync call in
        /// the same process skips its wait loop.
        /// </summary>
        private static bool hasCompleted = false;
        private string syncRunnerLogPath;
        #endregion
        public void RunSync(string aPairKey) {
            if (!checkLicense()) return;
            string path = SyncConfig.GetConfigFilePathForKey(aPairKey);
            SyncConfig config = SyncConfig.LoadConfig(path);
            if (config == null) {
                WriteLogMessage("AASyncRunner failed to load config [" + aPairKey + "] with path: " + path);
                return;
            }
            if (config.isRunningInBackground) {
                WriteLogMessage("AASyncRunner: Config [" + aPairKey + "] with path: " + path + "is running, run aborted");
                return;
            }
            // Saved before the sync starts, because the finished handler measures the duration
            // from config.LastSyncTime.
            config.LastSyncTime = DateTime.Now;
            config.ResetLastLogPath();
            config.Save();
            config.SynchronizationFinished += new SynchronizationFinishedEventHandler(config_SynchronizationFinished);
            config.StartSync(false);
            WriteLogMessage("AASyncRunner: started sync " + config.SyncConfigName + " [" +config.PairKey + "] at " + config.LastSyncTime.ToString());
            // Checks every two seconds, so RunSync can return up to two seconds after the handler
            // sets the flag.
            while (!hasCompleted) {
                Thread.Sleep(2000);
            }
        }
        private void config_SynchronizationFinished(Object sender, SynchronizationFinishedEventArgs e) {
            SyncConfig config = (SyncConfig)sender;
            if (config == null) return;
            // The whole hours are printed, days included: a 26-hour run is logged as 26h:0m:0s.
            TimeSpan execTime = DateTime.Now.Subtract(config.LastSyncTime);
            WriteLogMessage("AASyncRunner: config " + config.SyncConfigName + " [" + config.PairKey + "] has completed at " + DateTime.Now.ToString() + " Duration: " + (int)execTime.TotalHours + "h:" + execTime.Minutes + "m:" + execTime.Seconds + "s");
            hasCompleted = true;
        }

        public void WriteLogMessage(string aMessage) {
            StreamWriter runnerLog = null;
            try {
                // The path is resolved once and cached. The file is reopened in append mode on
                // every call, and a failure is printed to the console instead of thrown.
                if (syncRunnerLogPath == null) {
                    syncRunnerLogPath = AASyncGlobal.GetLogPath() + "AASyncRunner.log";
                }
                runnerLog = new StreamWriter(new FileStream(syncRunnerLogPath, FileMode.Append));
                runnerLog.WriteLine(aMessage);
                runnerLog.Flush();
            } catch (Exception ex) {
                Console.WriteLine("AASyncRunner WriteLogMessage to " + syncRunnerLogPath + "failed, error: " + ex.Message);
            } finally {
                if (runnerLog != null) {
                    runnerLog.Close();
                }
            }
        }
        #region Licensing
        private bool checkLicense() {
            String msg = null;
            String licensePath = AASyncGlobal.GetLicensePath();
            WrapperBase.GetRL(ref msg);
            int licenseValidation = WrapperBase.CanRun();
            // Both checks must pass: CanRun must return a positive value, and WrapperBase.__rl
            // must equal 111 after GetRL. Each failure logs its own message.
            if (licenseValidation <= 0) {
                WriteLogMessage("Licensing Error: " + msg);
                return false;
            } else if (WrapperBase.__rl != 111) {
                WriteLogMessage("Running AASync Service requires a license!");
                WriteLogMessage("License Directory Searched: " + licensePath);
                return false;
            }
            return true;
        }
        #endregion
        private static bool CanCallUnmanagedCode {
            get {
                try {
                    new System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode).Demand();
                } catch {
                    return false;
                }
                return true;
            }
        }
    }
}

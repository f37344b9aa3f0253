/*
 * Keeps the current application name for the whole process and builds per-user paths under an
 * AASync folder inside the application-data folder, with Logs and License beneath it.
 */
using System;
using System.IO;

namespace AASync.AASyncCore {
    public enum AASyncAppName {
        AASyncRunner
    }

    public static class AASyncGlobal {
        public static AASyncAppName CurrentApp { get; private set; }

        public static void SetCurrentAAsyncApp(AASyncAppName aApp) {
            CurrentApp = aApp;
        }

        public static string GetDataPath() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "AASync");
        }

        public static string GetLogPath() {
            // Creates the Logs folder on each call and ends the path with a separator, so callers
            // append a file name directly.
            return Directory.CreateDirectory(Path.Combine(GetDataPath(), "Logs")).FullName + Path.DirectorySeparatorChar;
        }

        public static string GetLicensePath() {
            return Path.Combine(GetDataPath(), "License");
        }
    }
}

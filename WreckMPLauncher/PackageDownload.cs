using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace WreckMPLauncher {
    /// <summary>
    /// Downloads the selected branch's package and installs it in the game directory.
    /// </summary>
    public static class PackageDownload {
        public static bool downloading = false;
        static bool cancelRequested = false;
        /// <summary>
        /// Asks the download under way to stop before it installs; with none under way there is
        /// nothing to stop, so the request lapses.
        /// </summary>
        public static bool needCancelDownload {
            get { return cancelRequested; }
            set { cancelRequested = value && downloading; }
        }

        public static List<(string language, string version)> detectedLanguages = new List<(string, string)>();
        /// <summary>
        /// Set when a package was installed while the game ran: the files it wrote need a restart
        /// of the game.
        /// </summary>
        public static bool needMismatchRestart = false;
        public static List<string> needMismatchNames = new List<string>();

        /// <summary>
        /// Returns whether the package was downloaded and installed. The beta branch is only
        /// downloaded with beta access, as INSTALL does.
        /// </summary>
        public static async Task<bool> DownloadBepInEx() {
            var installer = UpdatePackageChecker.Installer;
            if (installer.usingEAbranch && !installer.hasEAaccess)
                return false;
            downloading = true;
            try {
                var package = await RemoteServer.DownloadWreckMP(installer.usingEAbranch, installer.machineGUID, null);
                if (package == null || needCancelDownload)
                    return false;

                UpdatePackageChecker.packageHash = Convert.ToHexString(SHA256.HashData(package));
                installer.Install(new MemoryStream(package));
                if (ModSync.HasGameRunning()) {
                    needMismatchRestart = true;
                    needMismatchNames.AddRange(UpdatePackageChecker.ReadRecord(Util.gameDirectory!)!.Files.Keys.Select(Path.GetFileName)!);
                }
                return true;
            } finally {
                downloading = false;
                needCancelDownload = false;
            }
        }
    }
}

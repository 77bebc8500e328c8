using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;

namespace WreckMPLauncher {
    public enum UpdateCheckResult {
        Match,
        // The package recorded in the game directory isn't the latest of the branch, or none is.
        Mismatch,
        // A file of the game itself is missing.
        VanillaModified,
        // A file the package put in the game directory is missing or was changed.
        ModdedModified
    }

    /// <summary>
    /// What a package is: its version and branch and, in the record that Install leaves in the
    /// game directory, the hash of each file it put there.
    /// </summary>
    public class PackageManifest {
        public string AppVersion { get; set; }
        public string AppBranch { get; set; }
        public string RequiredMarathonVersion { get; set; }
        public Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// Checks the package installed in the game directory against the latest one on the servers.
    /// </summary>
    public static class UpdatePackageChecker {
        public const string RecordFile = "WreckMP.manifest.json";
        public const string GameExecutable = "mysummercar.exe";

        /// <summary>
        /// The launcher's one Installer.
        /// </summary>
        public static Installer Installer { get; } = new Installer();
        public static bool IsOnline => RemoteServer.serversReachable;
        // Offline the launcher's latest version is unknown, so there is no update to offer.
        public static bool SkipLauncherUpdate => !IsOnline;
        public static string newLauncherVersion = MainLauncher.launcherVersion;

        /// <summary>
        /// The latest package of the selected branch, loaded by Installer.LoadRemoteFields; its
        /// version is packageName, and packageHash the hash of the last package downloaded.
        /// </summary>
        public static PackageManifest manifest;
        public static string packageName;
        public static string packageHash;
        /// <summary>
        /// Version entries of the language patches by name; no server gives them yet.
        /// </summary>
        public static JsonElement? global;

        public static bool NewVersion = false;
        public static string vanillaFailedFile;
        public static string moddedFailedFile;

        /// <summary>
        /// Whether a package is recorded while none of its files are left, as after the game
        /// files were verified through Steam.
        /// </summary>
        public static bool VanillaInstalled {
            get {
                var record = ReadRecord(Util.gameDirectory!);
                return Installer.isInstalled && record != null && record.Files.Keys.All(file => !File.Exists(Path.Combine(Util.gameDirectory!, file)));
            }
        }

        /// <summary>
        /// Sets and returns NewVersion: whether the servers have a newer package than the one
        /// installed.
        /// </summary>
        public static bool InternalIsUpdateAvailable() {
            NewVersion = IsOnline && Installer.isInstalled && Installer.latestWreckMPVersion != null && Installer.latestWreckMPVersion != Installer.installedVersion;
            return NewVersion;
        }

        /// <summary>
        /// The check at start: nothing to check while nothing is installed.
        /// </summary>
        public static async Task<UpdateCheckResult> CheckHashes() {
            if (!Installer.isInstalled)
                return UpdateCheckResult.Match;
            return await InternalCheckHashes();
        }

        public static Task<UpdateCheckResult> InternalCheckHashes() {
            return Task.Run(() => {
                var dir = Util.gameDirectory!;
                var game = Path.Combine(dir, GameExecutable);
                if (!File.Exists(game)) {
                    vanillaFailedFile = game;
                    return UpdateCheckResult.VanillaModified;
                }

                var record = ReadRecord(dir);
                if (record == null || record.AppVersion != manifest?.AppVersion || record.AppBranch != manifest?.AppBranch)
                    return UpdateCheckResult.Mismatch;

                foreach (var (name, hash) in record.Files) {
                    var file = Path.Combine(dir, name);
                    if (!File.Exists(file) || HashFile(file) != hash) {
                        moddedFailedFile = file;
                        return UpdateCheckResult.ModdedModified;
                    }
                }
                return UpdateCheckResult.Match;
            });
        }

        /// <summary>
        /// The record Install left in the game directory, or null when there is none.
        /// </summary>
        public static PackageManifest ReadRecord(string gameDirectory) {
            var path = Path.Combine(gameDirectory, RecordFile);
            return File.Exists(path) ? JsonSerializer.Deserialize<PackageManifest>(File.ReadAllText(path)) : null;
        }

        public static string HashFile(string path) {
            using var stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }
    }
}

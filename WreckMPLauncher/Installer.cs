/*
 * Keeps the mod package's install state for a game directory, and changes that state.
 * LoadRemoteFields reads the record that Install writes into the game directory, asks the servers
 * for the latest versions and fills the shared UpdatePackageChecker fields. Install extracts a zip
 * package and writes that record, with a hash for each extracted file. Uninstall deletes the
 * recorded files, the BepInEx tree and the loader's files. TriggerManualUpdatePackage ties these
 * steps to the hash check: after repeated mismatches it uninstalls and downloads again, and it
 * drives the launcher's progress text through the MainWindow flags.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Documents.DocumentStructures;

namespace WreckMPLauncher {
    public class Installer {
        /// <summary>
        /// True only when the record in the game directory names the branch now in use; Install
        /// sets it and Uninstall clears it.
        /// </summary>
        public bool isInstalled = false;
        public string mscDir = "";
        public string installedVersion = "0.0.0.0";
        /// <summary>
        /// LoadRemoteFields copies this from the server manifest and Install writes it into the
        /// record, so LoadRemoteFields has to run first.
        /// </summary>
        public string latestWreckMPVersion = "0.0.0.0";
        public bool hasEAaccess = false;
        /// <summary>
        /// Once this is true, LoadRemoteFields never sets it back to false.
        /// </summary>
        public bool usingEAbranch = false;
        public bool isDeveloper = false;
        public string machineGUID = "";

        /// <summary>
        /// Returns false without doing anything when offline, while the game runs or while a
        /// download is in progress; once it starts, it returns true whatever the checks find.
        /// </summary>
        public async Task<bool> TriggerManualUpdatePackage() {
            if (!UpdatePackageChecker.IsOnline || ModSync.HasGameRunning() || PackageDownload.downloading)
                return false;

            // While this flag is 1, MainWindow.Update shows "Updating... n%".
            MainWindow.Instance.update_process_forced = 1;
            var result = await UpdatePackageChecker.InternalCheckHashes();
            // Checks again for as long as the modded files still differ and the user answers Yes,
            // waiting a second after each check; Cancel ends the loop with the last result.
            while (result == UpdateCheckResult.ModdedModified && (await Popup.Show("Corrupted modded files detected, trying again...", PopupButton.YesCancel, PopupIcon.Warning)) == true) {
                result = await UpdatePackageChecker.InternalCheckHashes();
                await Task.Delay(1000);
            }
            // With completed at 1 and forced at 0, MainWindow.Update shows "Update complete.".
            MainWindow.Instance.update_process_completed = 1;
            MainWindow.Instance.update_process_forced = 0;

            // Only a mismatch while online goes on to repair; any other result ends here with
            // true.
            if (result == UpdateCheckResult.Mismatch && UpdatePackageChecker.IsOnline) {
                // Refreshes the update state before hashing again, so the next check compares
                // against the newest data.
                UpdatePackageChecker.InternalIsUpdateAvailable();

                result = await UpdatePackageChecker.InternalCheckHashes();

                if (result == UpdateCheckResult.Mismatch) {
                    Trace.WriteLine("Verification fail, attempting again");
                    MainWindow.Instance.update_process_forced = 1;

                    // A second mismatch removes the package and downloads it again before the last
                    // check.
                    Uninstall();
                    await PackageDownload.DownloadBepInEx();
                    result = await UpdatePackageChecker.InternalCheckHashes();
                    if (result == UpdateCheckResult.Mismatch) {
                        Trace.WriteLine("Verification fail");
                        // Popup.Show is not awaited, so the flags, the alert text and the scroll
                        // reset below run while the message is still open.
                        Popup.Show("A file mismatch was detected. Please try again later. If the issue persists, please verify your game through Steam.", PopupButton.Ok, PopupIcon.Warning);
                    } else {
                        Popup.Show("All optional features have been successfully enabled!", PopupButton.Ok, PopupIcon.Info);
                    }
                    MainWindow.Instance.update_process_completed = 1;
                    MainWindow.Instance.update_process_forced = 0;
                    // Update runs on the window's dispatcher with the flags just set, so the alert
                    // reads "Update complete.".
                    MainWindow.Instance.Dispatcher.Invoke(() => MainWindow.Instance.Update(0));
                    MainLauncher.Instance.updateNotesScroller.ScrollToVerticalOffset(0);
                    return true;
                }

                // Reached when the check after the refresh no longer finds a mismatch.
                Popup.Show("All optional features have been successfully enabled!", PopupButton.Ok, PopupIcon.Info);
                MainLauncher.Instance.updateNotesScroller.ScrollToVerticalOffset(0);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Loads, for the branch now selected, the game directory, the beta access, the latest
        /// versions from the servers, and what Install left in the game directory.
        /// </summary>
        public async Task LoadRemoteFields() {
            // Throws when the game directory is unknown, before any field changes.
            mscDir = Util.gameDirectory ?? throw new DirectoryNotFoundException($"The game (Steam app {Util.SteamAppId}) was not found in Steam's library folders.");
            // The branch box may show Beta without access, for its changelog, without saving it.
            usingEAbranch = usingEAbranch || LauncherConfig.SelectedBranch == 1;
            // Read before the first request, so the install state is known while the servers answer.
            var record = UpdatePackageChecker.ReadRecord(mscDir);
            isInstalled = record != null && record.AppBranch == (usingEAbranch ? "beta" : "stable");
            installedVersion = isInstalled ? record!.AppVersion! : "0.0.0.0";
            machineGUID = MainLauncher.GetMachineGUID();
            hasEAaccess = await RemoteServer.GetUserBetaAccess(machineGUID);
            // When the servers can't be reached, the manifest and the package name keep the values
            // they already had.
            if (RemoteServer.serversReachable) {
                // A null answer keeps the launcher version already known.
                UpdatePackageChecker.newLauncherVersion = await RemoteServer.GetLatestLauncherVersion() ?? UpdatePackageChecker.newLauncherVersion;
                UpdatePackageChecker.manifest = new PackageManifest {
                    AppVersion = await RemoteServer.GetLatestWreckMPVersion(usingEAbranch),
                    AppBranch = usingEAbranch ? "beta" : "stable"
                };
                UpdatePackageChecker.packageName = UpdatePackageChecker.manifest.AppVersion;
            }
            // This is null when no manifest has ever been set; the null-forgiving operator does
            // not check it.
            latestWreckMPVersion = UpdatePackageChecker.manifest?.AppVersion!;
            var languages = await Util.GetDetectedLanguages();
            foreach (var language in languages) {
                // Looks up a key built from the branch and the language, for example
                // "version_#stable_en_patch" for branch stable and language "en"; with no
                // manifest, the branch defaults to stable.
                if (UpdatePackageChecker.global?.TryGetProperty("version_#" + (UpdatePackageChecker.manifest?.AppBranch ?? "stable") + "_" + language + "_patch", out JsonElement element) == true) {
                    // Keeps the text before the first semicolon, so "1.4;extra" gives "1.4".
                    string version = element.GetString()!.Split(';')[0];
                    PackageDownload.detectedLanguages.Add((language, version));
                }
            }

            // Runs after the manifest is set, so the update check sees the latest versions.
            UpdatePackageChecker.InternalIsUpdateAvailable();
        }

        /// <summary>
        /// Each call writes a new ini file to the temp folder, named with a random 16-character
        /// suffix; its targetAssembly points at the BepInEx preloader in the game directory.
        /// </summary>
        public void InsertDoorstopConfig() {
            var configPath = Path.Combine(Path.GetTempPath(), "wreckmpdoorstopconfig" + Util.RandomString(16) + ".ini");
            File.WriteAllText(configPath,
                $"[General]\ntargetAssembly={Path.Combine(Util.gameDirectory!, "BepInEx", "core", "BepInEx.Preloader.dll")}\n");
            // Appends the key string and then the ini path, in that order; RevertDoorstopConfig
            // resets the pairs by that key.
            RedirectorWriter.AppendStringToRedirectorPair(Util.gameDirectory, "LETHAL COMPANY!DOORSTOP_CONFIG_FILE_PATH",
            RedirectorWriter.DefaultDelimiter);
            RedirectorWriter.AppendStringToRedirectorPair(Util.gameDirectory, configPath, RedirectorWriter.DefaultDelimiter);
        }

        public void RevertDoorstopConfig() {
            // Resets the pairs under both forms of the key.
            RedirectorWriter.ResetAllPairsWithReference(Util.gameDirectory, "LETHAL COMPANY!DOORSTOP_CONFIG_FILE_PATH");
            RedirectorWriter.ResetAllPairsWithReference(Util.gameDirectory, "DOORSTOP_CONFIG_FILE_PATH");
            // Marks the mod list as needing a report again.
            ModlistProvider.needsReporting = true;
        }

        /// <summary>
        /// latestWreckMPVersion must be set first, because it becomes both the recorded and the
        /// installed version.
        /// </summary>
        public void Install(Stream streamResponse) {
            using var stream = new BufferedStream(streamResponse);
            using var archive = new ZipArchive(stream);

            // Overwrites files that are already in the game directory.
            archive.ExtractToDirectory(Util.gameDirectory, true);
            // File.Delete does nothing when the file is absent.
            File.Delete(Path.Combine(Util.gameDirectory!, "Wreckfest_x64_DX12.exe"));

            // The record of what the package put here, read back by LoadRemoteFields, the hash
            // checks and Uninstall.
            var record = new PackageManifest { AppVersion = latestWreckMPVersion, AppBranch = usingEAbranch ? "beta" : "stable" };
            // Entries with an empty Name are folders and are skipped. Each file present after
            // extraction is hashed under its path in the archive, and Uninstall later joins that
            // path to the game directory.
            foreach (var entry in archive.Entries) {
                var file = Path.Combine(Util.gameDirectory!, entry.FullName);
                if (entry.Name != "" && File.Exists(file))
                    record.Files[entry.FullName] = UpdatePackageChecker.HashFile(file);
            }
            // Written last, so a failure during extraction writes no new record.
            File.WriteAllText(Path.Combine(Util.gameDirectory!, UpdatePackageChecker.RecordFile), JsonSerializer.Serialize(record));
            installedVersion = latestWreckMPVersion;
            isInstalled = true;
        }

        public void Uninstall() {
            try {
                // With no record, this step deletes nothing and the steps after it still run.
                foreach (var file in UpdatePackageChecker.ReadRecord(Util.gameDirectory!)?.Files.Keys ?? Enumerable.Empty<string>())
                    File.Delete(Path.Combine(Util.gameDirectory!, file));
                File.Delete(Path.Combine(Util.gameDirectory!, UpdatePackageChecker.RecordFile));
                isInstalled = false;
                installedVersion = "0.0.0.0";

                // Deletes every file whose first folder below the game directory is exactly
                // "BepInEx": "BepInEx\core\a.dll" matches and "BepInExtra\a.dll" does not.
                Directory.GetFiles(Util.gameDirectory!, "*", SearchOption.AllDirectories).ToList().FindAll(file => Path.GetRelativePath(Util.gameDirectory!, file).Split(Path.DirectorySeparatorChar)[0] switch {
                    "BepInEx" => true,
                    _ => false
                }).ForEach(File.Delete);

                // Then removes the emptied BepInEx tree itself.
                if (Directory.Exists(Path.Combine(Util.gameDirectory!, "BepInEx"))) Directory.Delete(Path.Combine(Util.gameDirectory!, "BepInEx"), true);

                File.Delete(Path.Combine(Util.gameDirectory!, "doorstop_config.dll"));
                File.Delete(Path.Combine(Util.gameDirectory!, "doorstop_config.ini"));
                // Only coreclr.dll is removed from doorstop_libs; the folder itself stays.
                if (Directory.Exists(Path.Combine(Util.gameDirectory!, "doorstop_libs"))) File.Delete(Path.Combine(Util.gameDirectory!, "doorstop_libs", "coreclr.dll"));
                File.Delete(Path.Combine(Util.gameDirectory!, "Wreckfest_x64_DX12.exe"));

                Trace.TraceInformation("Succesfully uninstalled BepInEx");
                Trace.Flush();
            } catch (Exception e) {
                // The first failing step skips all the steps after it. If the game is running, the
                // message asks the user to close it; otherwise it shows the exception's message.
                Popup.Show(ModSync.HasGameRunning() ? "Your game is running, please stop running the game and try again." : "Failed to uninstall WreckMP: " + e.Message, PopupButton.Ok, PopupIcon.Error);
                Trace.TraceError("Failed to uninstall BepInEx: " + e);
                Trace.Flush();
            }
        }
    }
}

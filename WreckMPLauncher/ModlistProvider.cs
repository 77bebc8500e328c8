using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace WreckMPLauncher {
    /// <summary>
    /// The mods installed in the game directory (the dlls in its Mods folder, with the mod
    /// loader's MSCLoader.dll in the game's managed folder), checked against the server's
    /// blacklist and reported after a game session.
    /// </summary>
    public class ModlistProvider {
        /// <summary>
        /// Set when a game run ends, cleared once its report has been asked for.
        /// </summary>
        public static bool needsReporting = false;
        /// <summary>
        /// Waiters released when a browser sign-in ends.
        /// </summary>
        public static TaskCompletionSource<bool> loginCallback = new TaskCompletionSource<bool>();
        public static List<TaskCompletionSource<bool>> loginCallbacks = new List<TaskCompletionSource<bool>>();

        static string blacklistCSV;
        readonly string mscDir;

        public ModlistProvider() : this(UpdatePackageChecker.Installer.mscDir) { }

        public ModlistProvider(string mscDir) {
            this.mscDir = mscDir;
        }

        public async Task WriteBlacklist() {
            blacklistCSV = await RemoteServer.GetBlacklistedModsCSV();
        }

        public async Task ShowGameReportDialog() {
            if (PlayedBlacklistedMods().Any()) {
                MainLauncher.Instance.Blacklist.Text = $"Last {ValidatedPlayers.DateString} you played with unrecommended mods";
                MainLauncher.Instance.Blacklist.Visibility = Visibility.Visible;
            }
            needsReporting = false;
            if (!LauncherConfig.ShowGameReportWindow)
                return;

            // Over the launcher while it is on screen; it is hidden while the game runs.
            var window = new GameReportWindow();
            if (MainLauncher.Instance.IsVisible)
                window.Owner = MainLauncher.Instance;
            else
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.ShowDialog();

            if (window.dontShowAgain_Value)
                LauncherConfig.ShowGameReportWindow = false;
            LauncherConfig.ShownGameReportOn = DateTime.Now;
            if (window.send)
                await SendReport(window.goodGameplay == true);
        }

        /// <summary>
        /// Sends the rating with the installed mods and whether the mod loader is there.
        /// </summary>
        public Task SendReport(bool goodGameplay) {
            bool hasMSCLoader = File.Exists(Path.Combine(mscDir, "mysummercar_Data", "Managed", "MSCLoader.dll"));
            return RemoteServer.SendModReport(goodGameplay, hasMSCLoader, string.Join(",", InstalledMods()));
        }

        /// <summary>
        /// The installed mods that the server's blacklist names.
        /// </summary>
        public IEnumerable<string> PlayedBlacklistedMods() {
            var blacklist = (blacklistCSV ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            return InstalledMods().Intersect(blacklist, StringComparer.OrdinalIgnoreCase);
        }

        IEnumerable<string> InstalledMods() {
            var mods = Path.Combine(mscDir, "Mods");
            if (!Directory.Exists(mods))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(mods, "*.dll").Select(Path.GetFileNameWithoutExtension).Order()!;
        }
    }

    /// <summary>
    /// The game sessions whose mods were checked against the blacklist.
    /// </summary>
    public static class ValidatedPlayers {
        /// <summary>
        /// The day of the session just checked, as the blacklist notice names it.
        /// </summary>
        public static string DateString => DateTime.Now.ToString("dddd", CultureInfo.InvariantCulture);
    }
}

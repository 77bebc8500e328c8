using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Documents;
using Microsoft.Win32;
using ValveKeyValue;

namespace WreckMPLauncher {
    public static class Util {
        /// <summary>
        /// The game's Steam app id, the one PLAY starts.
        /// </summary>
        public const int SteamAppId = 516750;

        /// <summary>
        /// The game's directory: the GameDirectory setting, or, while it is empty, the game found
        /// in Steam's library folders, which is then saved. Null when the game isn't found.
        /// </summary>
        public static string gameDirectory {
            get {
                if (string.IsNullOrEmpty(LauncherConfig.GameDirectory) && OperatingSystem.IsWindows()
                    && Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) is string steam)
                    LauncherConfig.GameDirectory = FindSteamGame(steam, SteamAppId) ?? "";
                return string.IsNullOrEmpty(LauncherConfig.GameDirectory) ? null : LauncherConfig.GameDirectory;
            }
        }

        /// <summary>
        /// Finds an app's directory through the library folders that Steam, installed at
        /// steamPath, lists in steamapps/libraryfolders.vdf, and the app's manifest in the folder
        /// that holds it. Null when no folder holds the app.
        /// </summary>
        public static string FindSteamGame(string steamPath, int appId) {
            var serializer = KVSerializer.Create(KVSerializationFormat.KeyValues1Text);
            var options = new KVSerializerOptions { HasEscapeSequences = true };
            var library = new Library { libraryfolders = new LibraryFolders<int, LibraryFolder>() };

            using (var stream = File.OpenRead(Path.Combine(steamPath, "steamapps", "libraryfolders.vdf"))) {
                foreach (KVObject folder in serializer.Deserialize(stream, options)) {
                    var apps = new Apps<string, string>();
                    foreach (KVObject app in (System.Collections.Generic.IEnumerable<KVObject>)folder["apps"] ?? Enumerable.Empty<KVObject>())
                        apps[app.Name] = app.Value.ToString(CultureInfo.InvariantCulture);
                    library.libraryfolders[int.Parse(folder.Name)] = new LibraryFolder { path = folder["path"].ToString(CultureInfo.InvariantCulture), apps = apps };
                }
            }

            var holder = library.libraryfolders.Values.FirstOrDefault(folder => folder.apps.ContainsKey(appId.ToString()));
            if (holder == null)
                return null;
            var steamapps = Path.Combine(holder.path, "steamapps");
            using var manifest = File.OpenRead(Path.Combine(steamapps, $"appmanifest_{appId}.acf"));
            return Path.Combine(steamapps, "common", serializer.Deserialize(manifest, options)["installdir"].ToString(CultureInfo.InvariantCulture));
        }

        public static string RandomString(int length) {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, length).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        }

        /// <summary>
        /// The languages of this machine's user interface and region.
        /// </summary>
        public static Task<string[]> GetDetectedLanguages() {
            return Task.FromResult(new[] { CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, CultureInfo.CurrentCulture.TwoLetterISOLanguageName }.Distinct().ToArray());
        }

        public static int CompareVersions(Version a, Version b) {
            return a.CompareTo(b);
        }

        public static Run CreateRun(string text) {
            return new Run(text);
        }

        /// <summary>
        /// A link that the popup it is shown in opens in the browser.
        /// </summary>
        public static Hyperlink CreateHyperlink(string text, string url) {
            return new Hyperlink(new Run(text)) { NavigateUri = new Uri(url) };
        }
    }
}

/*
 * Tests three launcher helpers: only the newest Validator instance validates, the blacklist is
 * matched against the installed Mods dlls, and a Steam game is found through libraryfolders.vdf
 * and the appmanifest file. The blacklist test points RemoteServer at the live loopback endpoint
 * and primes its response. The Steam test builds both VDF files inside the test's game directory.
 */
using System.Text;
using Xunit;

namespace WreckMPLauncher.Tests
{
    public class ModTests : GameDirTest
    {
        [Fact]
        public void OnlyTheNewestValidatorValidates()
        {
            var older = new Validator();
            Assert.True(older.Validate());

            var newer = new Validator();
            // Creating a second Validator makes the first one's Validate return false.
            Assert.False(older.Validate());
            Assert.True(newer.Validate());
        }

        [Fact]
        public async Task BlacklistedModsAreTheInstalledOnesTheServerNames()
        {
            Setup.UseLiveEndpoint();
            // The list is comma-and-space separated and "badmod" is lower case, yet BadMod.dll is
            // reported with the file's own spelling; OtherMod is not installed and GoodMod is not
            // listed.
            Setup.Server.Responses["wmpmods/blacklist"] = Encoding.UTF8.GetBytes("badmod, OtherMod");
            Directory.CreateDirectory(InDir("Mods"));
            File.WriteAllText(InDir("Mods", "BadMod.dll"), "");
            File.WriteAllText(InDir("Mods", "GoodMod.dll"), "");

            var provider = new ModlistProvider(dir);
            await provider.WriteBlacklist();
            Assert.Equal(new[] { "BadMod" }, provider.PlayedBlacklistedMods());

            // A directory without a Mods folder gives an empty list, not an exception.
            Assert.Empty(new ModlistProvider(InDir("NoMods")).PlayedBlacklistedMods());
        }

        [Fact]
        public void SteamGameIsFoundInTheLibraryFolderHoldingIt()
        {
            // The Steam root lists two libraries, and app 516750 appears only in the second one.
            var steam = Directory.CreateDirectory(InDir("Steam")).FullName;
            var library = Directory.CreateDirectory(InDir("Library", "steamapps")).Parent!.FullName;
            Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
            // The $$ raw string interpolates with double braces, so the single braces stay literal
            // VDF syntax.
            File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"), $$"""
                "libraryfolders"
                {
                    "0"
                    {
                        "path"  "{{Escape(steam)}}"
                        "apps"
                        {
                            "228980"  "1024"
                        }
                    }
                    "1"
                    {
                        "path"  "{{Escape(library)}}"
                        "apps"
                        {
                            "516750"  "2048"
                        }
                    }
                }
                """);
            // installdir gives the folder name that is joined under steamapps/common.
            File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_516750.acf"), """
                "AppState"
                {
                    "appid"  "516750"
                    "installdir"  "My Summer Car"
                }
                """);

            Assert.Equal(Path.Combine(library, "steamapps", "common", "My Summer Car"), Util.FindSteamGame(steam, Util.SteamAppId));
            // An app id listed in no library gives null.
            Assert.Null(Util.FindSteamGame(steam, 1234));
        }

        static string Escape(string path)
        {
            // VDF strings escape backslashes, so Windows paths are written with each one doubled.
            return path.Replace("\\", "\\\\");
        }
    }
}

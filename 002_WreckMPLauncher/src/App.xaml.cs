using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Net.Http;
using System.Net;
using System.Diagnostics;

namespace WreckMPLauncher {
    public partial class RemoteServer {
        public static async Task<ulong?> GetUserID(string username) {
            var request = $"WreckMP/username2userid.php?username={username}";
            var response = await fetchContent(request);
            return ulong.TryParse(response, out var userid) ? (ulong?)userid : null;
        }


        public static async Task<string?> GetLinkedDeviceUUID(ulong userid, string token) {
            var request = $"WreckMP/userid2deviceuuid.php?userid={userid}";
            LoginResponse? response = await fetchContent<LoginResponse>(request, Payloads.Login(userid, token));
            return response?.deviceuuid;
        }


        public static async Task<bool> SetLinkedDeviceUUID(ulong userid, string token, string deviceuuid) {
            var request = "WreckMP/setdeviceuuid.php";
            LoginResponse? response = await fetchContent<LoginResponse>(
                    request, 
                    Payloads.Login(userid, token),
                    request => request.Headers.Add("X-DeviceUUID", deviceuuid)
            );
            if (response == null) return false;
            if (response?.deviceuuid != deviceuuid) return false;
            return true;
        }

        public static async Task<bool> GetUserBetaAccess(string deviceuuid) {
            var request = $"WreckMP/deviceuuid2betaaccess.php?deviceuuid={deviceuuid}";
            LoginResponse? response = await fetchContent<LoginResponse>(request);
            return response?.betaAccess ?? false;
        }

        public static async Task<string?> GetUsername(ulong userid, string token) {
            var request = $"WreckMP/userdetails.php?userid={userid}";
            UserDetailsResponse? response = await fetchContent<UserDetailsResponse>(request, Payloads.Login(userid, token));
            return response?.username;
        }

        public static async Task<string?> GetLatestLauncherVersion() {
            var response = await fetchContent("versions/launcher.txt");
            return response;
        }


        /// <summary>
        /// Return the currently uploaded version number on the server.
        /// </summary>
        public static async Task<string?> GetLatestWreckMPVersion(bool betaBranch) {
            var response = await fetchContent("versions/" + (betaBranch ? "beta" : "stable") + ".txt");
            return response;
        }

        public static async Task<string?> GetChangelog(bool betaBranch) {
            var response = await fetchContent("changelogs/" + (betaBranch ? "beta" : "stable") + ".txt");
            return response;
        }

        public async static Task<byte[]?> DownloadWreckMP(
                bool betaBranch, 
                string deviceuuid, 
                DownloadProgressChangedEventHandler downloadProgressChanged,
                bool cycleRemote = false
        ) {
            var request = (betaBranch ? "WreckMP-Beta-" : "WreckMP-V") + $"{deviceuuid}.zip";
            var baseUrl = (cycleRemote || downloadUseDebugUrl) ? debugUrl : "https://downloads.example/";

            using var client = new WebClient();
            client.DownloadProgressChanged += downloadProgressChanged;

            byte[]? result = null;
            try {
                result = await client.DownloadDataTaskAsync(baseUrl + request);
            } catch (WebException) { }

            if (result == null && !cycleRemote) {
                result = await DownloadWreckMP(betaBranch, deviceuuid, downloadProgressChanged, cycleRemote: true);
            }

            return result;
        }
        
        public async static Task<string?> GetBlacklistedModsCSV() {
            var response = await fetchContent("mslblacklist");
            return response;
        }

        public async static Task SendModReport(bool goodGameplay, bool hasMSCLoader, string modlistCSV) {
            await fetchContent("WreckMP/modreport.php", Payloads.ModReport(goodGameplay, hasMSCLoader, modlistCSV));
        }

        public const string debugUrl = "https://webhost.example:3333/";

        public static bool serversReachable = false;
        public static bool downloadUseDebugUrl = false;

        public static void OpenForeignPageInBrowser(string url) {
            Process.Start(new ProcessStartInfo(url) {
                UseShellExecute = true
            });
        }


        public static void OpenPageInBrowser(string path) {
            bool useTwa = Dispatcher.CurrentDispatcher.Invoke(
                () => User.Default.launch_install == LaunchInstall.TWA
            );
            Uri urlEncoded;

            if (useTwa) {
                urlEncoded = new Uri("intent://webhost.example/" + path +
                  "#Intent;scheme=https;" +
                  "package=example.wreckmp.app;" +
                  "component=example.wreckmp.app/.LauncherActivity;" +
                  "launchFlags=0x10000000;" +
                  ";end");
            } else {
    #if _LOCALHOST || DEBUG
                urlEncoded = new Uri("http://localhost:3333/" + path);
    #else
                urlEncoded = new Uri("https://webhost.example:3333/" + path);
    #endif
            }

            Process p = new Process();
            // Pass the path in url argument
            p.StartInfo = new ProcessStartInfo(urlEncoded.AbsoluteUri) {
                UseShellExecute = true
            };
            p.Start();
        }

    }


}

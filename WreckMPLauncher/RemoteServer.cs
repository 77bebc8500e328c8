/*
 * Talks to the launcher's web servers through a shared static HttpClient bound to one endpoint
 * from a fixed list, and falls back to the next endpoint when requests keep failing. The static
 * constructor picks the starting endpoint from saved config. The public methods build query
 * strings and read plain text or JSON replies, while GET and DownloadWreckMP share a retry scheme
 * that advances endpointIndex, persists it and rebuilds the client. Once every endpoint has
 * failed, serversReachable is cleared, and downloads then return null at once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Diagnostics;

namespace WreckMPLauncher
{
    public class RemoteServer
    {
        // The Endpoints setting, when set, points the launcher at other servers.
        internal static readonly string[] endpoints = !string.IsNullOrEmpty(LauncherConfig.Endpoints) ? LauncherConfig.Endpoints.Split(' ') : new string[] {
            "https://launcher.example:2443/",
            "https://mirror.example/"
        };

        public const string debugUrl = "https://launcher.example:3333/";
        /// <summary>
        /// Index into endpoints shared by all requests; it is persisted through LauncherConfig
        /// whenever a failure changes it.
        /// </summary>
        internal static int endpointIndex = 0;

        public static bool serversReachable = true;
        public static bool downloadUseDebugUrl = false;

        static HttpClient webclient;

        static RemoteServer()
        {
            endpointIndex = LauncherConfig.EndpointIndex;
            // The saved index is reused only while the launcher version matches the one last run
            // and the index was saved under 7 days ago; otherwise the first endpoint is tried
            // first.
            if (MainLauncher.launcherVersion != LauncherConfig.LastRanVersion
              || (DateTime.Now - LauncherConfig.EndpointIndexTime).TotalDays >= 7)
            {
                endpointIndex = 0;
            }
            SetEndpoint(false);
            LauncherConfig.LastRanVersion = MainLauncher.launcherVersion;
        }

        internal static void SetEndpoint(bool save)
        {
            if (save)
            {
                LauncherConfig.EndpointIndex = endpointIndex;
                LauncherConfig.EndpointIndexTime = DateTime.Now;
            }
            // A new client replaces the old one because HttpClient rejects BaseAddress changes
            // once it has sent a request; the 5 second timeout makes a stalled server fail fast
            // into the retry path.
            webclient = new HttpClient { BaseAddress = new Uri(endpoints[endpointIndex]) };
            webclient.Timeout = TimeSpan.FromSeconds(5);
        }

        public static void OpenForeignPageInBrowser(string url)
        {
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        public static void OpenPageInBrowser(string path)
        {
            OpenForeignPageInBrowser("https://launcher.example/" + path);
        }

        public static async Task<ulong?> GetUserID(string username)
        {
            string res = await GET("users/getid?username=" + Uri.EscapeDataString(username));
            // An empty, failed or non-numeric reply means no such user; otherwise the body is
            // parsed as a decimal id.
            return ulong.TryParse(res, out ulong id) ? id : null;
        }

        public static async Task<string> GetLinkedDeviceUUID(ulong userid, string token)
        {
            LoginResponse? jsonResponse = await GET<LoginResponse>(
              $"devices/linkstatus?usertoken={token}&userid={userid}");

            // Exit code 1 is mapped to the marker string bauth and code 4 to the linked uuid; any
            // other code gives null.
            if (jsonResponse == null) return null;
            if (jsonResponse?.exitCode == 1) return "bauth";
            return jsonResponse?.exitCode == 4 ? jsonResponse?.uuid : null;
        }

        public static async Task<bool> SetLinkedDeviceUUID(
          ulong userid,
          string token,
          string deviceuuid
        )
        {
            LoginResponse? jsonResponse = await GET<LoginResponse>(
              $"devices/setdevice?usertoken={token}&userid={userid}&deviceuuid={deviceuuid}");

            return jsonResponse != null && jsonResponse?.exitCode == 0;
        }

        public static async Task<bool> GetUserBetaAccess(string deviceuuid)
        {
            if (!File.Exists(Login.authFilePath)) return false;

            LoginResponse? jsonResponse = await GET<LoginResponse>(
              $"mods/getkeys?deviceuuid={deviceuuid}&modids=BeerMP"
            );

            // Access requires the auth file on disk, exit code 0 and a non-null first access key;
            // if any of these is missing, the method returns false.
            return jsonResponse == null
              ? false
              : (jsonResponse?.exitCode != 0 ? false : jsonResponse?.accesskeys[0] != null);
        }

        public static async Task<string> GetUsername(
          ulong userid,
          string token)
        {
            UserDetailsResponse? jsonResponse = await GET<UserDetailsResponse>(
              $"users/tokenlogin?token={token}&id={userid}");

            if (jsonResponse == null) return null;
            
            if (!jsonResponse.Value.tokenIsValid) return null;

            string deviceCheck = await GetLinkedDeviceUUID(userid, token);
            // A valid token is not enough: the account must also be linked to this machine, so the
            // bauth marker or another device's uuid both return null.
            if (deviceCheck == null || deviceCheck != MainLauncher.GetMachineGUID()) return null;

            return jsonResponse?.username;
        }

        public static async Task<string> GetLatestLauncherVersion()
        {
            return await GET("mods/ver?modid=WreckMPLauncher");
        }

        public static async Task<string> GetLatestWreckMPVersion(bool betaBranch)
        {
            return await GET(
              "mods/ver?modid=" + (betaBranch ? "BeerMP" : "BeerMPpublicrelease")
            );
        }

        public static async Task<string> GetChangelog(
          bool betaBranch)
        {
            return await GET(
              "mods/changelog?modid=" + (
                betaBranch ? "BeerMP" : "BeerMPpublicrelease"
              )
            );
        }

        public static async Task<byte[]> DownloadWreckMP(
          bool betaBranch,
          string deviceuuid,
          System.Net.DownloadProgressChangedEventHandler downloadProgressChanged,
          bool cycleRemote = false)
        {
            try
            {
                if (!serversReachable) return null;
                using var wc = new WebClient();
                wc.DownloadProgressChanged += downloadProgressChanged;

                // This uses WebClient with a full URL so the supplied handler receives download
                // progress; when downloadUseDebugUrl is set, debugUrl replaces the current
                // endpoint.
                var data = await wc.DownloadDataTaskAsync(
                  (downloadUseDebugUrl ? debugUrl : endpoints[endpointIndex]) +
                    "mods/download?deviceuuid=" + deviceuuid +
                    "&modid=" + (
                    betaBranch ? "BeerMP" : "BeerMPpublicrelease"
                  )
                );
                Endpoint.finish_count++;
                return data;
            }
            catch (Exception ex)
            {
                // This follows the same retry scheme as GET: each endpoint gets two attempts
                // before the next is tried.
                if (cycleRemote)
                {
                    if (++endpointIndex >= endpoints.Length)
                    {
                        serversReachable = false;
                        endpointIndex = 0;
                        SetEndpoint(true);
                        await ExceptionHelper.CrashAsync(
                          "../launcher_dwerr.log",
                          "DOWNLOAD",
                          "A fatal error occured when downloading WreckMP",
                          ex,
                          false
                        );
                        return null;
                    }
                    SetEndpoint(true);
                }
                return await DownloadWreckMP(
                  betaBranch,
                  deviceuuid,
                  downloadProgressChanged,
                  !cycleRemote
                );
            }
        }

        public static async Task<string> GetBlacklistedModsCSV()
        {
            return await GET("wmpmods/blacklist");
        }

        public static async Task SendModReport(
          bool goodGameplay,
          bool hasMSCLoader,
          string modlistCSV)
        {
            // Bit 1 marks goodGameplay and bit 2 marks hasMSCLoader, so both true sends flags 3.
            int flags = 0;
            if (goodGameplay) flags |= 1;
            if (hasMSCLoader) flags |= 2;

            var startInfo = new ProcessStartInfo
            {
                FileName = "curl",
                CreateNoWindow = true
            };
            // curl -d posts the CSV as the request body; ArgumentList passes each argument
            // separately, so the CSV needs no shell quoting, and a null list is sent as an empty
            // body.
            startInfo.ArgumentList.Add("-d");
            startInfo.ArgumentList.Add(modlistCSV ?? "");
            startInfo.ArgumentList.Add(
              $"{endpoints[endpointIndex]}wmpmods/modreport" +
              $"?guid={MainLauncher.GetMachineGUID()}&flags={flags}&v=2");

            var curl = Process.Start(startInfo);

            if (curl != null)
            {
                await curl.WaitForExitAsync();
            }
        }

        /// <summary>
        /// Only exceptions, such as connection errors or the timeout, trigger a retry; an error
        /// status still returns its body. Trace with two endpoints starting at 0: fail on 0, retry
        /// 0 with cycleRemote true, fail, move to 1 and persist, retry 1 twice, then the index
        /// passes the end, serversReachable is cleared, index 0 is saved, the error is logged and
        /// null is returned.
        /// </summary>
        static async Task<string> GET(string request, bool cycleRemote = false)
        {
            try
            {
                using HttpResponseMessage res = await webclient.GetAsync(request);
                return await res.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                if (cycleRemote)
                {
                    if (++endpointIndex >= endpoints.Length)
                    {
                        serversReachable = false;
                        endpointIndex = 0;
                        SetEndpoint(true);
                        await ExceptionHelper.CrashAsync(
                          "../launcher_geterr.log",
                          "HTTPS GET",
                          "Can't connect to the servers",
                          ex,
                          false
                        );
                        return null;
                    }
                    SetEndpoint(true);
                }
                return (await GET(request, !cycleRemote));
            }
        }

        static async Task<T?> GET<T>(string request) where T : struct
        {
            string json = await GET(request);
            if (json == null) return null;
            // IncludeFields makes the serializer bind public fields as well as properties.
            var serializeOptions = new JsonSerializerOptions() { IncludeFields = true };
            try
            {
                return JsonSerializer.Deserialize<T>(json, serializeOptions);
            }
            catch (JsonException)
            {
                // A body that is not JSON, such as an error page, counts as no reply.
                return null;
            }
        }
    }
}

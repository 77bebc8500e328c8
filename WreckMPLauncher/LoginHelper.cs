/*
 * Completes a browser sign-in through a local HTTP listener. It waits for a GET request whose
 * query carries a Steam user id and an access token, answers it with status 200 and stops the
 * listener. It then hands the values to the callback and tells every waiter in ModlistProvider
 * whether the sign-in succeeded.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Shell;
using static WreckMPLauncher.LauncherConfig;

namespace WreckMPLauncher {
    internal partial class LoginHelper {
        public async void StartServer() {
            StartListener();
            while (Listener.IsListening) {
                var context = await Listener.GetContextAsync();
                var request = context.Request;
                var response = context.Response;

                // Requests with any other method are skipped, and the loop waits for the next one.
                if (request.HttpMethod == "GET") {
                    try {
                        // Substring(2) drops the first two characters, so
                        // "/?steamUserId=7&steamAccessToken=t" is parsed as
                        // "steamUserId=7&steamAccessToken=t".
                        var nameValueCollection = HttpUtility.ParseQueryString(request.RawUrl!.Substring(2));
                        string? token = nameValueCollection["steamAccessToken"];
                        // A missing or non-numeric id throws, which ends the sign-in with no user
                        // and no token.
                        ulong SteamID = ulong.Parse(nameValueCollection["steamUserId"]!);
                        var stream = response.OutputStream;

                        if (token != null)
                            MainLauncher.Instance.withForceUpdate.IsEnabled = false;

                        context.Response.StatusCode = 200;
                        stream.Close();
                        StopServer(true, SteamID, token);
                        return;
                    }
                    catch (Exception e) {
                        Trace.TraceError("Failed to login to mod upload service: " + e.ToString());
                        StopServer(true);
                        return;
                    }
                }
            }
            // Reached only when the listener stops before any GET has been handled.
            StopServer(false);
        }

        public void StopServer(bool triggerCallback, ulong? callbackUser = default, string? callbackToken = default) {
            // Invoke runs the listener stop and the callback on the dispatcher's thread and waits
            // until they finish.
            dispatcher.Invoke(() => {
                Listener.Stop();
                if (triggerCallback) {
                    Trace.WriteLine("Callback triggered for mod upload login");
                    callback(callbackUser, callbackToken);
                } else
                    Trace.WriteLine("Stopped mod upload login");
            });
            // Succeeds only when both a user and a token are present; TrySetResult ignores any
            // completion after the first.
            ModlistProvider.loginCallback.TrySetResult(callbackUser != null && callbackToken != null);
            // Once loginCallback finishes, its result is copied to each of the extra waiters.
            ModlistProvider.loginCallback.Task.ContinueWith(_ => {
                foreach (TaskCompletionSource<bool> task in ModlistProvider.loginCallbacks) {
                    if (_.IsCompleted)
                        task.SetResult(_.Result);
                }
            });
        }
    }
}

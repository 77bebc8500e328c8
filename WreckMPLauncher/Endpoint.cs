/*
 * Fills the launcher's endpoint list with one button for each RemoteServer endpoint. The endpoints
 * are pinged one after another, with a 5 s timeout for each. Each button shows the response time
 * or "unreachable". Clicking a button selects that endpoint, resets finish_count and hides the
 * selector.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace WreckMPLauncher {
    /// <summary>
    /// The endpoint chooser: lists RemoteServer's endpoints with their ping; the one chosen
    /// serves the launcher's requests and is saved.
    /// </summary>
    public static class Endpoint {
        /// <summary>
        /// The downloads finished from the current endpoint.
        /// </summary>
        public static int finish_count = 0;

        public static async void PingAllEndpoints() {
            var launcher = MainLauncher.Instance;
            // The client is disposed when the method ends, after every ping; the buttons never use
            // it.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            for (int i = 0; i < RemoteServer.endpoints.Length; i++) {
                // A copy of i for the click lambda; without it, every button would see the loop's
                // final value.
                int index = i;
                string ping;
                var stopwatch = Stopwatch.StartNew();
                try {
                    using var response = await client.GetAsync(RemoteServer.endpoints[i]);
                    // GetAsync does not throw on an error status, so any reply counts as
                    // reachable, and the time runs up to the response headers.
                    ping = $"{stopwatch.ElapsedMilliseconds} ms";
                } catch (Exception) {
                    ping = "unreachable";
                }

                var choice = new Button { Content = $"{RemoteServer.endpoints[i]}   {ping}", Height = 28, Margin = new Thickness(0, 0, 0, 5) };
                choice.Click += (s, e) => {
                    RemoteServer.endpointIndex = index;
                    RemoteServer.SetEndpoint(true);
                    finish_count = 0;
                    // Clears any running animation on Visibility, which would otherwise override
                    // the local Collapsed value.
                    launcher.EndpointSelector.BeginAnimation(UIElement.VisibilityProperty, null);
                    launcher.EndpointSelector.Visibility = Visibility.Collapsed;
                };
                launcher.EndpointList.Children.Add(choice);
            }
        }
    }
}

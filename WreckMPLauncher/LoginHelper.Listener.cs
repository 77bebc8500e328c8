using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Threading;

namespace WreckMPLauncher {
    /// <summary>
    /// Signs a player in through the website: StartServer listens on a loopback port, opens the
    /// sign-in page with that address, and the page calls back with the Steam user id and token,
    /// which StopServer hands to the callback on the dispatcher (nulls when the sign-in failed).
    /// </summary>
    internal partial class LoginHelper {
        readonly Dispatcher dispatcher;
        readonly Action<ulong?, string> callback;
        HttpListener Listener;

        public LoginHelper(Dispatcher dispatcher, Action<ulong?, string> callback) {
            this.dispatcher = dispatcher;
            this.callback = callback;
        }

        /// <summary>
        /// Starts a new listener on a free loopback port and opens the sign-in page, which
        /// calls back at that address.
        /// </summary>
        void StartListener() {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var address = $"http://localhost:{port}/";
            Listener = new HttpListener();
            Listener.Prefixes.Add(address);
            Listener.Start();
            RemoteServer.OpenPageInBrowser("signin?callback=" + Uri.EscapeDataString(address));
        }
    }
}

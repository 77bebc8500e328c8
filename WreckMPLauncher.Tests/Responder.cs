/*
 * A loopback HTTP server that stands in for the launcher's API. Start creates a new HttpListener
 * on the fixed Port and runs an accept loop in the background. Each request is answered on its own
 * task, which records it in Requests before it waits on Gate. Stop closes the listener, which ends
 * the loop, and Start can bring it back on the same port.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace WreckMPLauncher.Tests
{
    /// <summary>
    /// The launcher's web API on loopback: answers a request with the bytes of the longest
    /// path+query prefix in Responses (404 without one) and closes each connection. While Gate
    /// is set, answers wait for it.
    /// </summary>
    public class Responder
    {
        /// <summary>
        /// Port 0 makes the OS pick an unused port; it is read back and released so that
        /// HttpListener can bind it.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly ConcurrentDictionary<string, byte[]> Responses = new();
        public readonly ConcurrentQueue<string> Requests = new();
        public TaskCompletionSource? Gate;
        HttpListener listener = null!;

        public Responder()
        {
            Start();
        }

        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            // The accept loop runs unawaited, so Start returns at once.
            _ = Serve(listener);
        }

        public void Stop()
        {
            listener.Close();
        }

        async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // GetContextAsync throws once Stop closes the listener, and the loop then
                    // ends.
                    return;
                }
                _ = Answer(context);
            }
        }

        async Task Answer(HttpListenerContext context)
        {
            try
            {
                // The leading slash is trimmed so that keys are written like "mods/ver?modid=...".
                var request = context.Request.Url!.PathAndQuery.TrimStart('/');
                Requests.Enqueue(request);
                if (Gate != null)
                    await Gate.Task;
                // Every key the request starts with is a candidate, and the longest one wins;
                // "mods/ver?modid=X" matches both "mods/" and "mods/ver?modid=X", and the longer
                // key is used.
                var body = Responses.Where(r => request.StartsWith(r.Key)).MaxBy(r => r.Key.Length).Value;
                context.Response.KeepAlive = false;
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null)
                    await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
            catch (Exception)
            {
                // Any failure aborts the response, so the client sees a broken connection.
                context.Response.Abort();
            }
        }
    }
}

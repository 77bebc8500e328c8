/*
 * Runs once, before any test, to start one shared Responder and to point LauncherConfig at two
 * loopback endpoints. Parallel tests are turned off because tests share this server,
 * RemoteServer's statics and the saved settings. GameDirTest gives each test its own temporary
 * game directory and a helper that builds zip packages in memory.
 */
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WreckMPLauncher.Tests
{
    static class Setup
    {
        /// <summary>
        /// Serves RemoteServer's endpoint 1; endpoint 0 is a free port nothing listens on.
        /// </summary>
        public static Responder Server = null!;

        [ModuleInitializer]
        internal static void Init()
        {
            Program.TERMINAL_MODE = true;
            Server = new Responder();
            LauncherConfig.Endpoints = $"http://127.0.0.1:{Responder.FreePort()}/ http://127.0.0.1:{Server.Port}/";
            LauncherConfig.EndpointIndex = 0;
            // A save time far in the past; RemoteServerTests shows that an old save makes startup
            // ignore the saved index.
            LauncherConfig.EndpointIndexTime = new DateTime(2000, 1, 1);
        }

        /// <summary>
        /// Marks the servers reachable and selects endpoint 1, the Responder.
        /// </summary>
        public static void UseLiveEndpoint()
        {
            RemoteServer.serversReachable = true;
            RemoteServer.endpointIndex = 1;
            RemoteServer.SetEndpoint(false);
        }
    }

    /// <summary>
    /// A fresh game directory per test, set as LauncherConfig.GameDirectory.
    /// </summary>
    public abstract class GameDirTest : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory.
        /// </summary>
        protected readonly string dir = Directory.CreateTempSubdirectory("wreckmp-").FullName;

        protected GameDirTest()
        {
            LauncherConfig.GameDirectory = dir;
        }

        public void Dispose()
        {
            // Deletes the directory recursively, with everything the test installed.
            Directory.Delete(dir, true);
        }

        protected string InDir(params string[] parts)
        {
            return Path.Combine(dir, Path.Combine(parts));
        }

        public static byte[] Zip(params string[] names)
        {
            var memory = new MemoryStream();
            // leaveOpen keeps the stream usable after the archive is disposed, which writes the
            // zip's closing data before ToArray copies the bytes.
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                foreach (var name in names)
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write("content of " + name);
            return memory.ToArray();
        }
    }
}

/*
 * Tests how RemoteServer picks, falls back from and saves its endpoint, using Setup's loopback
 * Responder as endpoint 1 and a dead port as endpoint 0. The constructor primes the version answer
 * for every test. Tests change saved launcher settings and restore the live endpoint in finally
 * blocks, so later tests start from a working server. StartWith reruns RemoteServer's static
 * constructor to test how it picks the endpoint at startup.
 */
using System.Reflection.Emit;
using System.Text;
using WreckMPLauncher.Properties;
using Xunit;

namespace WreckMPLauncher.Tests
{
    public class RemoteServerTests
    {
        const string VersionRequest = "mods/ver?modid=BeerMPpublicrelease";

        public RemoteServerTests()
        {
            Setup.Server.Responses[VersionRequest] = Encoding.UTF8.GetBytes("1.2.0");
        }

        [Fact]
        public async Task RequestIsAnsweredByTheEndpointInUse()
        {
            Setup.UseLiveEndpoint();
            Setup.Server.Requests.Clear();

            Assert.Equal("1.2.0", await RemoteServer.GetLatestWreckMPVersion(false));
            // Exactly one request arrives, so the live endpoint answered on the first try.
            Assert.Equal(new[] { VersionRequest }, Setup.Server.Requests);
        }

        [Fact]
        public async Task FailingEndpointIsLeftForTheNextOneAndSaved()
        {
            // Starts on dead endpoint 0 with a save time far in the past.
            LauncherConfig.EndpointIndex = 0;
            LauncherConfig.EndpointIndexTime = new DateTime(2000, 1, 1);
            RemoteServer.endpointIndex = 0;
            RemoteServer.SetEndpoint(false);

            // The call still succeeds, because it moved from endpoint 0 to endpoint 1.
            Assert.Equal("1.2.0", await RemoteServer.GetLatestWreckMPVersion(false));

            Assert.Equal(1, RemoteServer.endpointIndex);
            // Reload drops unsaved changes to the settings, so the values read next must have been
            // saved.
            Settings.Default.Reload();
            Assert.Equal(1, LauncherConfig.EndpointIndex);
            Assert.InRange(LauncherConfig.EndpointIndexTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public async Task NoEndpointAnsweringGivesNullAndIsLogged()
        {
            Setup.UseLiveEndpoint();
            LauncherConfig.EndpointIndex = 1;
            // The log sits one level above the working directory; its length is taken first so
            // that only text written by this test is searched.
            var log = Path.GetFullPath("../launcher_geterr.log");
            long logLength = File.Exists(log) ? new FileInfo(log).Length : 0;
            // With the listener closed, neither endpoint answers.
            Setup.Server.Stop();
            try
            {
                Assert.Null(await RemoteServer.GetLatestWreckMPVersion(false));

                Assert.False(RemoteServer.serversReachable);
                // After every endpoint fails, the saved index goes back to 0.
                Assert.Equal(0, LauncherConfig.EndpointIndex);
                Assert.Contains("HTTPS GET", File.ReadAllText(log).Substring((int)logLength));
            }
            finally
            {
                // Start reopens the listener on the same Port, so later tests can reach it again.
                Setup.Server.Start();
                Setup.UseLiveEndpoint();
            }
        }

        [Fact]
        public async Task SignInReadsAnErrorPageAsNoAnswer()
        {
            Setup.UseLiveEndpoint();
            // An HTML error body where a number is expected: "42" parses to 42UL, while this page
            // gives null.
            var errorPage = Encoding.UTF8.GetBytes("<html>502 Bad Gateway</html>");
            Setup.Server.Responses["users/getid?username=player"] = Encoding.UTF8.GetBytes("42");
            Setup.Server.Responses["users/getid?username=nobody"] = errorPage;
            Setup.Server.Responses["devices/linkstatus"] = errorPage;

            Assert.Equal(42UL, await RemoteServer.GetUserID("player"));
            Assert.Null(await RemoteServer.GetUserID("nobody"));
            Assert.Null(await RemoteServer.GetLinkedDeviceUUID(42, "token"));
        }

        [Fact]
        public void StartReusesTheSavedEndpointOnlyWhenRecentAndSameVersion()
        {
            try
            {
                // A recent save with the same version keeps index 1; a save 8 days old or a
                // different last-ran version gives 0, and the start records the current version.
                Assert.Equal(1, StartWith(MainLauncher.launcherVersion, DateTime.Now));
                Assert.Equal(0, StartWith(MainLauncher.launcherVersion, DateTime.Now.AddDays(-8)));
                Assert.Equal(0, StartWith("1.1.9.1", DateTime.Now));
                Assert.Equal(MainLauncher.launcherVersion, LauncherConfig.LastRanVersion);
            }
            finally
            {
                Setup.UseLiveEndpoint();
            }
        }

        static int StartWith(string lastRanVersion, DateTime savedAt)
        {
            LauncherConfig.EndpointIndex = 1;
            LauncherConfig.EndpointIndexTime = savedAt;
            LauncherConfig.LastRanVersion = lastRanVersion;
            // A value no start gives, in case the start does not run.
            RemoteServer.endpointIndex = 7;
            // TypeInitializer.Invoke does not run an initialized type's static constructor again
            // on .NET 10, so the start is called from IL.
            var start = new DynamicMethod("start", null, Type.EmptyTypes, typeof(RemoteServer).Module, true);
            var il = start.GetILGenerator();
            // Calling the type initializer method directly runs its body again.
            il.Emit(OpCodes.Call, typeof(RemoteServer).TypeInitializer!);
            il.Emit(OpCodes.Ret);
            start.CreateDelegate<Action>()();
            return RemoteServer.endpointIndex;
        }
    }

    public class LauncherConfigTests
    {
        [Fact]
        public void UnsetBranchReadsAsStable()
        {
            // -1 is saved to settings, and LauncherConfig reads it back as 0.
            Settings.Default.SelectedBranch = -1;
            Settings.Default.Save();
            Assert.Equal(0, LauncherConfig.SelectedBranch);
        }
    }
}

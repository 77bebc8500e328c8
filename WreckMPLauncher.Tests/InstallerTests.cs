/*
 * Installs a two-entry package into a fresh temporary game directory, then checks extraction, the
 * saved record, hash-check results, update availability and the doorstop redirector entries.
 * Several tests share UpdatePackageChecker.Installer, the checker's manifest and RemoteServer's
 * static flags, so each test sets the values it depends on before asserting. Setup turns off test
 * parallelization, so these shared values cannot be changed by two tests at the same time.
 * PackageDownloadTests sends real requests to Setup's loopback Responder and relies on the
 * constructor having selected the live endpoint first.
 */
using Xunit;

namespace WreckMPLauncher.Tests
{
    public class InstallerTests : GameDirTest
    {
        const string Preloader = "BepInEx/core/BepInEx.Preloader.dll";
        const string Mod = "Mods/WreckMP.dll";

        /// <summary>
        /// Version and branch flag are pinned before Install, so the record reads "1.2.0" and
        /// "stable"; the zip holds both entries, each containing the text "content of " plus its
        /// own name.
        /// </summary>
        static void Install(Installer installer)
        {
            installer.latestWreckMPVersion = "1.2.0";
            installer.usingEAbranch = false;
            installer.Install(new MemoryStream(Zip(Preloader, Mod)));
        }

        [Fact]
        public void InstallExtractsThePackageAndRecordsIt()
        {
            var installer = new Installer();
            Install(installer);

            // Zip writes "content of " plus the entry name, so this text shows the file came out
            // of the package.
            Assert.Equal("content of " + Mod, File.ReadAllText(InDir("Mods", "WreckMP.dll")));
            Assert.True(File.Exists(InDir("BepInEx", "core", "BepInEx.Preloader.dll")));
            Assert.True(installer.isInstalled);
            Assert.Equal("1.2.0", installer.installedVersion);
            var record = UpdatePackageChecker.ReadRecord(dir);
            Assert.Equal(("1.2.0", "stable"), (record.AppVersion, record.AppBranch));
            // Order() sorts the keys so the result does not depend on record order; "BepInEx/..."
            // sorts before "Mods/...".
            Assert.Equal(new[] { Preloader, Mod }, record.Files.Keys.Order());
        }

        [Fact]
        public async Task HashChecksFindWhatChanged()
        {
            var installer = UpdatePackageChecker.Installer;
            Install(installer);
            File.WriteAllText(InDir(UpdatePackageChecker.GameExecutable), "game");
            UpdatePackageChecker.manifest = new PackageManifest { AppVersion = "1.2.0", AppBranch = "stable" };
            Assert.Equal(UpdateCheckResult.Match, await UpdatePackageChecker.CheckHashes());

            File.AppendAllText(InDir("Mods", "WreckMP.dll"), "changed");
            Assert.Equal(UpdateCheckResult.ModdedModified, await UpdatePackageChecker.InternalCheckHashes());
            Assert.Equal(InDir("Mods", "WreckMP.dll"), UpdatePackageChecker.moddedFailedFile);

            // The mod file is still modified here, yet the result is Mismatch, so a version
            // difference is reported ahead of a modified mod file.
            UpdatePackageChecker.manifest.AppVersion = "1.3.0";
            Assert.Equal(UpdateCheckResult.Mismatch, await UpdatePackageChecker.InternalCheckHashes());

            // The version still differs and the mod is still changed, yet VanillaModified wins, so
            // the vanilla check comes first of the three.
            File.Delete(InDir(UpdatePackageChecker.GameExecutable));
            Assert.Equal(UpdateCheckResult.VanillaModified, await UpdatePackageChecker.InternalCheckHashes());
            Assert.Equal(InDir(UpdatePackageChecker.GameExecutable), UpdatePackageChecker.vanillaFailedFile);

            // With nothing marked installed, CheckHashes reports Match despite every difference
            // set up above.
            installer.isInstalled = false;
            Assert.Equal(UpdateCheckResult.Match, await UpdatePackageChecker.CheckHashes());
        }

        [Fact]
        public void UpdateIsAvailableOnlyWhenInstalledOnlineAndBehind()
        {
            // Starts with all four conditions true, then turns each one off by itself to show that
            // it alone blocks the update.
            var installer = UpdatePackageChecker.Installer;
            installer.installedVersion = "1.2.0";
            installer.latestWreckMPVersion = "1.3.0";
            installer.isInstalled = true;
            RemoteServer.serversReachable = true;
            Assert.True(UpdatePackageChecker.InternalIsUpdateAvailable());

            RemoteServer.serversReachable = false;
            Assert.False(UpdatePackageChecker.InternalIsUpdateAvailable());
            // Restored so that the next case tests isInstalled on its own.
            RemoteServer.serversReachable = true;

            installer.isInstalled = false;
            Assert.False(UpdatePackageChecker.InternalIsUpdateAvailable());

            installer.isInstalled = true;
            // Equal installed and latest versions mean the installer is not behind.
            installer.latestWreckMPVersion = "1.2.0";
            Assert.False(UpdatePackageChecker.InternalIsUpdateAvailable());
        }

        [Fact]
        public void DoorstopPairsAreWrittenForTheRunAndRemovedAfter()
        {
            var installer = new Installer();
            installer.InsertDoorstopConfig();

            var redirector = InDir(RedirectorWriter.RedirectorFile);
            // The redirector holds one pair: a key line, then the path of a config file whose
            // targetAssembly points at the preloader inside the game directory.
            var entries = File.ReadAllLines(redirector);
            Assert.Equal(2, entries.Length);
            Assert.Equal("LETHAL COMPANY!DOORSTOP_CONFIG_FILE_PATH", entries[0]);
            Assert.Contains("targetAssembly=" + InDir("BepInEx", "core", "BepInEx.Preloader.dll"), File.ReadAllText(entries[1]));
            // The test deletes the config file itself; the checks after the revert look only at
            // the redirector file and the reporting flag.
            File.Delete(entries[1]);

            ModlistProvider.needsReporting = false;
            installer.RevertDoorstopConfig();
            Assert.False(File.Exists(redirector));
            Assert.True(ModlistProvider.needsReporting);
        }

        [Fact]
        public void ResettingAReferenceKeepsTheOtherPairsInOrder()
        {
            // Appends the pairs A→1, B→2, A→3, C→4 as alternating lines, so reference "A" appears
            // twice.
            foreach (var entry in new[] { "A", "1", "B", "2", "A", "3", "C", "4" })
                RedirectorWriter.AppendStringToRedirectorPair(dir, entry, RedirectorWriter.DefaultDelimiter);

            // Both A pairs are removed together with their values, and the B and C pairs keep
            // their order.
            RedirectorWriter.ResetAllPairsWithReference(dir, "A");

            Assert.Equal(new[] { "B", "2", "C", "4" }, File.ReadAllLines(InDir(RedirectorWriter.RedirectorFile)));
        }
    }

    public class PackageDownloadTests : GameDirTest
    {
        /// <summary>
        /// Matched by the Responder as a prefix; deviceuuid equals the machineGUID that the
        /// constructor sets.
        /// </summary>
        const string DownloadRequest = "mods/download?deviceuuid=device-1&modid=BeerMPpublicrelease";

        /// <summary>
        /// Each test starts on the live endpoint, with a zip that holds only the mod dll served for
        /// the download request.
        /// </summary>
        public PackageDownloadTests()
        {
            Setup.UseLiveEndpoint();
            Setup.Server.Responses[DownloadRequest] = Zip("Mods/WreckMP.dll");
            var installer = UpdatePackageChecker.Installer;
            installer.machineGUID = "device-1";
            installer.usingEAbranch = false;
            installer.latestWreckMPVersion = "1.2.0";
        }

        [Fact]
        public async Task DownloadInstallsThePackage()
        {
            // finish_count is static and carries counts from earlier tests, so the test compares
            // against a snapshot instead of a fixed number.
            int finished = Endpoint.finish_count;

            Assert.True(await PackageDownload.DownloadBepInEx());

            Assert.True(File.Exists(InDir("Mods", "WreckMP.dll")));
            Assert.Equal("1.2.0", UpdatePackageChecker.ReadRecord(dir).AppVersion);
            Assert.Equal(finished + 1, Endpoint.finish_count);
        }

        [Fact]
        public async Task BetaWithoutAccessDownloadsNothing()
        {
            var installer = UpdatePackageChecker.Installer;
            installer.usingEAbranch = true;
            installer.hasEAaccess = false;
            Setup.Server.Requests.Clear();
            try
            {
                Assert.False(await PackageDownload.DownloadBepInEx());
                // No request at all shows that the download is refused before the server is
                // contacted.
                Assert.Empty(Setup.Server.Requests);
            }
            finally
            {
                // Restores the shared installer's branch flag, even if an assertion fails.
                installer.usingEAbranch = false;
            }
        }

        [Fact]
        public async Task CancelledDownloadInstallsNothing()
        {
            // Setting the flag while no download is running reads back false.
            PackageDownload.needCancelDownload = true;
            Assert.False(PackageDownload.needCancelDownload);

            // While the Gate is set, every response waits for it, so the test can cancel while the
            // request is still open.
            Setup.Server.Gate = new TaskCompletionSource();
            Setup.Server.Requests.Clear();
            try
            {
                var download = PackageDownload.DownloadBepInEx();
                // Polls up to 500 times with 10 ms waits, about 5 s, until the request reaches the
                // server.
                for (int i = 0; i < 500 && !Setup.Server.Requests.Contains(DownloadRequest); i++)
                    await Task.Delay(10);
                Assert.True(PackageDownload.downloading);
                PackageDownload.needCancelDownload = true;
                // The cancel flag is set before the response is released, and the download then
                // returns false.
                Setup.Server.Gate.SetResult();

                Assert.False(await download);
            }
            finally
            {
                // TrySetResult frees a response still waiting if an assertion failed earlier;
                // clearing Gate lets later requests be answered without waiting.
                Setup.Server.Gate.TrySetResult();
                Setup.Server.Gate = null;
            }
            Assert.False(File.Exists(InDir("Mods", "WreckMP.dll")));
            Assert.False(PackageDownload.needCancelDownload);
        }
    }
}

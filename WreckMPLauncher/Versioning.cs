using System;

namespace WreckMPLauncher {
    public static class Versioning {
        /// <summary>
        /// The version of the mod in use: the package installed in the game directory.
        /// </summary>
        public static Version MarathonVersion => Version.TryParse(UpdatePackageChecker.Installer.installedVersion, out var version) ? version : new Version(0, 0);
    }
}

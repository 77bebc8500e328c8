using System.Diagnostics;

namespace WreckMPLauncher {
    public static class ModSync {
        /// <summary>
        /// Whether the game's process, the one PLAY waits for, is running.
        /// </summary>
        public static bool HasGameRunning() {
            return Process.GetProcessesByName("mysummercar").Length > 0;
        }
    }
}

using Microsoft.Win32;
using System;
using System.Windows;
using WreckMPLauncher.Properties;

namespace WreckMPLauncher {
    public partial class LauncherConfig {
        public static int SelectedBranch { 
            get { return Settings.Default.SelectedBranch == -1 ? 0 : Settings.Default.SelectedBranch; } 
            set { Settings.Default.SelectedBranch = value; Settings.Default.Save(); } 
        }
        public static bool ShowGameReportWindow {
            get { return Settings.Default.ShowGameReportWindow; }
            set {  Settings.Default.ShowGameReportWindow = value; Settings.Default.Save(); }
        }
        public static DateTime ShownGameReportOn {
            get { return Settings.Default.ShownGameReportOn; }
            set { Settings.Default.ShownGameReportOn = value; Settings.Default.Save(); }
        }
        /// <summary>
        /// The endpoint RemoteServer uses, -1 until one is chosen, and when it was saved.
        /// </summary>
        public static int EndpointIndex {
            get { return Settings.Default.EndpointIndex; }
            set { Settings.Default.EndpointIndex = value; Settings.Default.Save(); }
        }
        public static DateTime EndpointIndexTime {
            get { return Settings.Default.EndpointIndexTime; }
            set { Settings.Default.EndpointIndexTime = value; Settings.Default.Save(); }
        }
        /// <summary>
        /// The launcher version that ran last.
        /// </summary>
        public static string LastRanVersion {
            get { return Settings.Default.LastRanVersion; }
            set { Settings.Default.LastRanVersion = value; Settings.Default.Save(); }
        }
        /// <summary>
        /// The launcher's web API endpoints, separated by spaces; empty for the built-in ones.
        /// </summary>
        public static string Endpoints {
            get { return Settings.Default.Endpoints; }
            set { Settings.Default.Endpoints = value; Settings.Default.Save(); }
        }
        /// <summary>
        /// The game's directory; empty until it is found.
        /// </summary>
        public static string GameDirectory {
            get { return Settings.Default.GameDirectory; }
            set { Settings.Default.GameDirectory = value; Settings.Default.Save(); }
        }
    }
}

using Microsoft.Win32;
using System;
using System.Windows;
using WreckMPLauncher.Properties;

namespace WreckMPLauncher {
    public static class LauncherConfig {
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
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace WreckMPLauncher
{
    /// <summary>
    /// How the launcher reports: to popups, or to the console in terminal mode; and the log
    /// files the reports go to.
    /// </summary>
    public static class Program
    {
        public static bool TERMINAL_MODE = false;
        public static bool POPUPS_ENABLED = true;

        /// <summary>
        /// Appends a report, under the time it was written, to the log file at path.
        /// </summary>
        public static Task UpdateLog(string path, string text)
        {
            return File.AppendAllTextAsync(path, $"[{DateTime.Now:u}] {text}\n");
        }

        /// <summary>
        /// Shows an error popup on the launcher's UI thread and returns once it is closed.
        /// </summary>
        public static void OpenPopup(string text, string details)
        {
            Application.Current.Dispatcher.Invoke(() => Popup.Show(text + "\n\n" + details, PopupButton.Ok, PopupIcon.Error));
        }
    }
}

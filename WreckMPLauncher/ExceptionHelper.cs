using System;
using System.Threading.Tasks;

namespace WreckMPLauncher
{
    static class ExceptionHelper
    {
        /// <summary>
        /// Writes the report to the log file, then shows popupText with the details, or writes
        /// them to the console in terminal mode; exits with -2 when crash is set.
        /// </summary>
        internal static async Task CrashAsync(string file, string action, string popupText, Exception ex, bool crash)
        {
            await Program.UpdateLog(file, $"{action}\n---------\nTerminalMode: {Program.TERMINAL_MODE}, AppDomain.Exit: False, Cleanup:\n{ex}");

            if (!Program.TERMINAL_MODE)
            {
                if (Program.POPUPS_ENABLED)
                {
                    Program.OpenPopup(popupText, ((ex != null) ? $"Details: '{ex}'" : ""));
                }
                if (crash)
                    Environment.Exit(-2);
            }
            else
            {
                Console.WriteLine($"Exception ({file} :: {action}): {ex}");

                if (crash)
                    Environment.Exit(-2);
            }
        }
    }
}

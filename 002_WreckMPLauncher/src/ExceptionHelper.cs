using System;
using System.Threading.Tasks;

namespace WreckMPLauncher
{
    static class ExceptionHelper
    {
        internal static async Task ReportException(string file, string action, Exception ex, string popupText, bool crash)
        {
            await Program.UpdateLog($"{file} :: {action}", $"---------\nTerminalMode: {Program.TERMINAL_MODE}, AppDomain.Exit: False, Cleanup:\n{ex}");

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

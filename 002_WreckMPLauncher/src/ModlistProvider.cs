using System.Threading.Tasks;
using System.Windows;

namespace WreckMPLauncher {
    public class ModlistProvider {
        public async Task ShowGameReportDialog() {
            MainLauncher.Instance.Blacklist.Text = $"Last {ValidatedPlayers.DateString} you played with unrecommended mods";
            MainLauncher.Instance.Blacklist.Visibility = Visibility.Visible;
        }
    }
}

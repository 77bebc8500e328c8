using System;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace WreckMPLauncher {
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login: Window {
        public static readonly string authFilePath = ".auth";
        public static ulong userid;
        public static string token = "";
        public static string username = "";
        public static bool loggedIn = false;

        public static void WriteAuthFile(ulong userid, string token) {
        }

        public static void ReadAuthFile(out ulong userid, out string token) {
            userid = 0xffff_ffff_ffff_ffff;
            token = "";
        }

        public static async Task IssueLogin(ulong userid, string token) {
            WriteAuthFile(userid, token);

            var deviceuuid = await RemoteServer.GetLinkedDeviceUUID(userid, token);
            if (deviceuuid == null || deviceuuid != Stats.deviceUUID) {
                throw new Exception("Error issuing token.");
            }

            Login.userid = userid;
            Login.token = token;
            Login.username = (await RemoteServer.GetUsername(userid, token)) ?? "";
            loggedIn = true;

            await RemoteServer.SetLinkedDeviceUUID(userid, token, Stats.deviceUUID);
            await MainWindow.CheckBetaAccess();
        }

        public static async Task LoadLogin() {
            ReadAuthFile(out var userid, out var token);
            await IssueLogin(userid, token);
        }
    }
}

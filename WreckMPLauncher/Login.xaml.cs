/*
 * Signs a player in by resolving the account name to a user id and checking the token against the
 * device the service has linked to that account. If no device is linked yet, it links this
 * machine, then saves the id and token to a file in the user's application data folder. IssueLogin
 * runs the same device checks with popups instead of the form and also fills the static loggedIn,
 * userid, token and username fields. LoadLogin restores those fields at startup from the saved
 * file. The window itself skips straight to MainLauncher when the file already exists.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UIColor = System.Windows.Media.Color;

namespace WreckMPLauncher
{
    public partial class Login : Window
    {
        private AnimatedElement exitApp;
        private AnimatedElement minimizeApp;

        /// <summary>
        /// Written by WriteAuthFile and read back by ReadAuthFile. The Loaded handler and LoadLogin
        /// treat the file's mere existence as a saved sign-in.
        /// </summary>
        public static readonly string authFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WreckMPauth");
        /// <summary>
        /// Shared sign-in state, set by LoadLogin and IssueLogin but not by the button login path.
        /// </summary>
        public static bool loggedIn = false;
        public static ulong userid;
        public static string token;
        public static string username;

        public Login(MainLauncher launcher)
        {
            InitializeComponent();

            // Closing this window hands control back to the launcher that was passed in.
            exitApp = new(exitAppButton, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOver_animatedBrushes = new AnimatedBrush[] { new(UIColor.FromRgb(107, 119, 138), System.Windows.Media.Colors.Red, exitAppButton.Foreground) },
                mouseClickAction = (AnimatedElement s, MouseButtonEventArgs e, object[] args) => { this.Close(); launcher.Show(); }
            };
            minimizeApp = new(minimizeAppButton, AnimateEvents.MouseEnter | AnimateEvents.MouseLeave | AnimateEvents.MouseClick)
            {
                mouseOver_animatedBrushes = new AnimatedBrush[] { new(UIColor.FromRgb(107, 119, 138), UIColor.FromRgb(0, 136, 255), minimizeAppButton.Foreground) },
                mouseClickAction = (AnimatedElement s, MouseButtonEventArgs e, object[] args) => { WindowState = WindowState.Minimized; }
            };

            // Once the window has loaded, a saved auth file skips the form. A new MainLauncher is
            // shown and this window closes, without the file's contents being checked.
            Loaded += (s, e) =>
            {
                if (File.Exists(authFilePath))
                {
                    new MainLauncher().Show();
                    Close();
                }
            };

        }

        private async void forgotPassLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if(await Popup.Show("You can find your login token by going into your account settings. Do you wish to open them now?", PopupButton.YesNo, PopupIcon.Info))
                    RemoteServer.OpenPageInBrowser("account");
            }
        }

        private void registerLink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                RemoteServer.OpenPageInBrowser("signin");
            }
        }

        /// <summary>
        /// Empty fields return silently. Each later failure writes to the error label or shows a
        /// popup, then stops before any file is written.
        /// </summary>
        private async void loginBtn_Click(object sender, RoutedEventArgs e)
        {
            if (usernameForm.Text.Length == 0 || passwordForm.Password.Length == 0)
                return;

            if (!RemoteServer.serversReachable)
            {
                await Popup.Show("You can't login when the servers are unreachable. Try restarting the launcher.", PopupButton.Ok, PopupIcon.Error);
                return;
            }

            var userid = await RemoteServer.GetUserID(usernameForm.Text);
            if (userid == null)
            {
                loginErrorLabel.Content = "The account does not exist.";
                return;
            }

            // The service answers with the linked device id, null when no device is linked yet, or
            // the string "bauth", which this code treats as a rejected username or token.
            var validLinked = await RemoteServer.GetLinkedDeviceUUID(userid.Value, passwordForm.Password);
            if (validLinked == "bauth")
            {
                loginErrorLabel.Content = "The username or token is incorrect.";
                return;
            }

            string machineGUID = MainLauncher.GetMachineGUID();

            // With no linked device, this machine is linked. A false result is reported as the
            // device being on cooldown.
            if (validLinked == null)
            {
                if (!await RemoteServer.SetLinkedDeviceUUID(userid.Value, passwordForm.Password, machineGUID))
                {
                    loginErrorLabel.Content = "The device is on cooldown. Please try again later.";
                    return;
                }
            }
            else if (validLinked != machineGUID)
            {
                // A different linked device blocks the login; the popup only offers to open the
                // account page.
                if (await Popup.Show("The account device UUID is not matching the current device UUID. If you changed your device please go to your account settings, unlink your device and try logging in again. Do you wish to open your account settings?", PopupButton.YesNo, PopupIcon.Error))
                    RemoteServer.OpenPageInBrowser("account");
                return;
            }

            // Reached when the linked id equals this machine's id or linking just succeeded.
            // Unlike IssueLogin, this path leaves the static fields unchanged.
            WriteAuthFile(userid.Value, passwordForm.Password);
            new MainLauncher().Show();
            Close();
        }

        private void appBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        #region Auth File
        /// <summary>
        /// Writes the user id as 8 bytes in the machine's byte order, then each token char as its 2
        /// UTF-16 bytes, so a token "ab" gives a 12-byte file. Each call overwrites the file.
        /// </summary>
        public static void WriteAuthFile(ulong userid, string token)
        {
            var buf = new byte[8 + (2 * token.Length)];
            BitConverter.GetBytes(userid).CopyTo(buf, 0);

            int i = 8, j = 0;
            while (i < buf.Length)
            {
                BitConverter.GetBytes(token[j]).CopyTo(buf, i);
                i += 2; j++;
            }

            File.WriteAllBytes(authFilePath, buf);
        }
        public static void ReadAuthFile(out ulong userid, out string token)
        {
            // Reverses WriteAuthFile: bytes 0 to 7 become the user id and each following pair of
            // bytes becomes one char.
            var buf = File.ReadAllBytes(authFilePath);

            // A file shorter than 10 bytes holds no complete token char and throws, so a file
            // saved with an empty token is rejected too.
            if (buf.Length < 10)
                throw new Exception();

            userid = BitConverter.ToUInt64(buf, 0);

            token = "";
            for (int i = 8; i < buf.Length; i += 2)
            {
                token += BitConverter.ToChar(buf, i).ToString();
            }
        }
        #endregion

        #region Loading
        public static async Task LoadLogin()
        {
            // Without reachable servers the saved file is ignored and loggedIn stays false.
            loggedIn = RemoteServer.serversReachable && File.Exists(authFilePath);

            if (loggedIn)
                ReadAuthFile(out userid, out token);

            if (loggedIn)
            {
                // The saved token is checked by asking for the username. A null answer clears
                // loggedIn, though userid and token keep the file's values. The local variable
                // shadows the static field, hence Login.username below.
                var username = await RemoteServer.GetUsername(userid, token);
                loggedIn = username != null;
                if (username != null)
                    Login.username = username;
            }
        }

        public static async Task IssueLogin(ulong userid, string token)
        {
            // Cleared first so that every early return below leaves the player signed out.
            loggedIn = false;
            var validLinked = await RemoteServer.GetLinkedDeviceUUID(userid, token);
            if (validLinked == "bauth")
            {
                await Popup.Show("An error occured while logging in: ERR_INVALID_CREDENTIALS", PopupButton.Ok, PopupIcon.Error, true);
                return;
            }

            string machineGUID = MainLauncher.GetMachineGUID();
            
            if (validLinked == null)
            {
                if (!await RemoteServer.SetLinkedDeviceUUID(userid, token, machineGUID))
                {
                    await Popup.Show("Your account device is on cooldown. Please try again later.", PopupButton.Ok, PopupIcon.Error, true);
                    return;
                }
            }
            else if (validLinked != machineGUID)
            {
                if (await Popup.Show("The linked device is not matching the current device. If you changed your device please go to your account settings, unlink your device and try logging in again. Do you wish to open your account settings?", PopupButton.YesNo, PopupIcon.Error))
                    RemoteServer.OpenPageInBrowser("account");
                return;
            }

            // A missing username does not fail the login; the previous static value is kept.
            var username = await RemoteServer.GetUsername(userid, token);
            if(username != null)
                Login.username = username;

            // The state and the auth file are updated only after every device check has passed.
            loggedIn = true;
            Login.userid = userid;
            Login.token = token;
            Login.WriteAuthFile(userid, token);
        }
        #endregion
    }
}

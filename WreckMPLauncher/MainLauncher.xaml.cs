using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Media = System.Windows.Media;

namespace WreckMPLauncher
{
	public partial class MainLauncher : Window
	{
        /// <summary>
        /// Set only at the end of the constructor, so it is null while InitializeComponent runs.
        /// </summary>
        public static MainLauncher Instance { get; private set; }

        /// <summary>
        /// Becomes true only after the whole Loaded sequence, fade-in included, has finished
        /// without throwing.
        /// </summary>
        public bool finishedLoading;
		private AnimatedElement exitApp;
		private AnimatedElement minimizeApp;

		/// <summary>
		/// Moves both inner gradient stops to the same offset, so the edge between blue and grey is
		/// hard. For example, a value of 0.4 paints the left 40% of the bar blue.
		/// </summary>
		private double LoadingProgress
		{
			get { return leftLoadingGradientStop.Offset; }
			set { leftLoadingGradientStop.Offset = value; rightLoadingGradientStop.Offset = value; }
		}

		/// <summary>
		/// Loop condition of animateLoadingTask; nothing in this class sets it to false.
		/// </summary>
		private bool animateLoading = true;

		/// <summary>
		/// Dot diameters in pixels: a dot sits at 7 while its sine is negative and grows to 10 at
		/// the sine's peak.
		/// </summary>
		private const float minLoadingEr = 7.0f;
		private const float maxLoadingEr = 10.0f;

		/// <summary>
		/// Compared as an exact string with the server's latest launcher version, so any difference
		/// at all forces the update prompt.
		/// </summary>
		public const string launcherVersion = "1.1.9.2";

		private Installer installer;
		private ModlistProvider modlistProvider;
		private LoginHelper loginHelper;

		public MainLauncher()
		{
            try
            {
				InitializeComponent();
            }
            catch (Exception e)
            {
				// A failure to build the XAML goes to the crash helper, which writes its log one
				// folder above the working directory.
				ExceptionHelper.CrashAsync("../launcher_crash.log", "INIT", "A fatal error occured when loading the launcher", e, true);
            }

			exitApp = new AnimatedElement(exitAppButton, AnimateEvents.MouseOver | AnimateEvents.MouseClick)
			{
				mouseOver_animatedBrushes = new AnimatedBrush[] {
					new AnimatedBrush(Media.Color.FromRgb(107, 119, 138),
						Media.Colors.Red, exitAppButton.Foreground),
				},
				mouseClickAction = (AnimatedElement s, MouseButtonEventArgs e, object[] args) =>
				{
					// Ends the whole process with exit code 0 rather than closing the window.
					Environment.Exit(0);
				},
			};

			minimizeApp = new AnimatedElement(minimizeAppButton, AnimateEvents.MouseOver | AnimateEvents.MouseClick)
			{
				mouseOver_animatedBrushes = new AnimatedBrush[] {
					new AnimatedBrush(Media.Color.FromRgb(107, 119, 138),
						Media.Color.FromRgb(0, 136, 255), minimizeAppButton.Foreground),
				},
				mouseClickAction = (AnimatedElement s, MouseButtonEventArgs e, object[] args) =>
				{
					// Only minimizes; the launcher and any running await chains keep going.
					WindowState = WindowState.Minimized;
				},
			};

			// The startup work is async and reads laid-out sizes such as ActualHeight, so it runs
			// on Loaded rather than in the constructor.
			Loaded += MainLauncher_Loaded;
			// The changelog's page dots, the first one focused.
			updateNotesScroller.Tag = new Ellipse[] { pageDot1, pageDot2, pageDot3 };
			focusedEllipse = pageDot1;
			Instance = this;
		}

		/// <summary>
		/// Logs the machine GUID and every value under the launcher's current-user registry key,
		/// one "name: value" line each. If the key is missing, it shows an error and exits the
		/// process before any file is written.
		/// </summary>
		private void LogStartupDebug()
        {
			var infoText = $"[STARTUP DEBUG INFO]\n\nMachineGUID: \"{GetMachineGUID()}\"";
			infoText += $"\n\nWreckMP registry:";
			var registry = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SolberelDevelopment\WreckMP");
            if (registry == null)
            {
				MessageBox.Show("WreckMP register does not exist. Please reinstall the software.", "Fatal error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
            }
            foreach (var name in registry.GetValueNames())
            {
				infoText += $"\n{name}: \"{registry.GetValue(name)}\"";
            }
			File.WriteAllText("../startup_debug.log", infoText);
        }

		/// <summary>
		/// The order matters here. Remote fields must load before anything reads mscDir or
		/// usingEAbranch, and the login must load before the buttons are chosen. The changelog is
		/// sized only after button visibility is final.
		/// </summary>
		private async void MainLauncher_Loaded(object sender, RoutedEventArgs e)
		{
            try
            {
				LogStartupDebug();
				LoadingProgress = 0;

				installer = UpdatePackageChecker.Installer;
				await installer.LoadRemoteFields();

				modlistProvider = new ModlistProvider(installer.mscDir);
				await modlistProvider.WriteBlacklist();

				// Index 1 is the Beta item and 0 is Stable, matching the ComboBox items in the
				// XAML.
				branchComboBox.SelectedIndex = installer.usingEAbranch ? 1 : 0;
				LauncherConfig.SelectedBranch = branchComboBox.SelectedIndex;

				// Login_done is the callback handed to the helper and runs when the browser login
				// finishes.
				loginHelper = new LoginHelper(Dispatcher, Login_done);

				await Login.LoadLogin();
				if (Login.loggedIn)
				{
					SetWelcomeString();
				}
				else
				{
					welcomeText.Content = "Welcome! (Not logged in)";
					// An auth file left on disk without a valid login counts as a stale login.
					// BadLogin deletes the file, uninstalls an installed mod and shows the
					// logged-out popup.
					if (File.Exists(Login.authFilePath))
                    {
						// Token disappeared (expired)
						BadLogin(true);
					}
				}

				// The two buttons share one grid cell, so exactly one of them is visible.
				loginBtn.Visibility = (Login.loggedIn ? Visibility.Hidden : Visibility.Visible);
				logoutBtn.Visibility = (!Login.loggedIn ? Visibility.Hidden : Visibility.Visible);

				// The install button and the play group also share a cell; the uninstall button is
				// shown only when the mod is installed.
				if (installer.isInstalled)
				{
					installBtn.Visibility = Visibility.Hidden;
				}
				else
				{
					runGameBtnGroup.Visibility = Visibility.Hidden;
					uninstallBtn.Visibility = Visibility.Hidden;
				}

				loading.Visibility = Visibility.Hidden;
				
				if (installer.isInstalled && RemoteServer.serversReachable)
				{
					EnableUpdateButton();
				}
				else
				{
					// Offline or not installed: the mod version label stays blank and only the
					// launcher version shows.
					UpdateVersionString(null);
				}
				ScaleChangelog();
				await LoadUpdateNotes();

				// The dot animation runs on a thread-pool task that is never awaited and reaches
				// the UI through Dispatcher.Invoke.
				_ = Task.Run(animateLoadingTask);
				await AnimateShow();
				finishedLoading = true;
			}
            catch (Exception ex)
            {
				// Any failure in the sequence goes to the crash helper, and finishedLoading stays
				// false.
				await ExceptionHelper.CrashAsync("../launcher_crash.log", "LOADED", "An error occured during loading the launcher", ex, true);
			}
		}

		/// <summary>
		/// Sets the scroller's top and bottom margins so it fills only the space between the two
		/// sidebar panels, reusing the left margin as the gap. For example, a left margin of 10 and
		/// a top panel 120 high give a top margin of 130.
		/// </summary>
		private void ScaleChangelog()
		{
			// Forces a measure so that ActualHeight reflects any buttons just hidden or shown.
			sidebarTopPanel.UpdateLayout();
			var m = updateNotesScroller.Margin;
			m.Top = m.Left + sidebarTopPanel.ActualHeight;
			m.Bottom = m.Left + sidebarBottomPanel.ActualHeight;
			updateNotesScroller.Margin = m;
		}

		private async Task AnimateShow()
		{
			// Runs 51 steps of 10 ms each, with t going 0, 0.02 … 1.00. Each step is rounded to
			// two decimals so float drift cannot skip the final t = 1 step, where opacity reaches
			// 1 and the blur radius reaches 0.
			for (float t = 0.0f; t <= 1.0f; t = (MathF.Round(t + 0.02f, 2)))
			{
				var val = (MathF.Sin(t * MathF.PI / 2));
				Opacity = val;
				windowBlur.Radius = (1 - val) * 5;
				await Task.Delay(10);
			}
		}
		
		/// <summary>
		/// Clears the login. removeFile deletes the auth file and showErr controls the popup. An
		/// installed mod is always uninstalled; logging out reuses this method with the popup
		/// turned off.
		/// </summary>
		private void BadLogin(bool removeFile, bool showErr = true)
		{
			if (removeFile) File.Delete(Login.authFilePath);
			if (installer.isInstalled) installer.Uninstall();
			if (showErr) Popup.Show("The login is outdated and you have been logged out. Please log in again.", PopupButton.Ok, PopupIcon.Error);
		}

		/// <summary>
		/// The process exits after a popup when the server's launcher version differs from
		/// launcherVersion, or when its reply is too long. If the check itself throws, servers are
		/// only marked unreachable and the launcher goes on offline.
		/// </summary>
		public static async Task CheckIfLauncherUpdated()
        {
            try
			{
				var latestLauncherVer = await RemoteServer.GetLatestLauncherVersion();
				if (latestLauncherVer.Length > "XX.XX.XXXX".Length)
				{
                    // Server returned invalid version
                    await Popup.Show("The server returned invalid version. Please try again later.", PopupButton.Ok, PopupIcon.Error);
					Environment.Exit(0);
                }
				if (latestLauncherVer != launcherVersion)
				{
					var result = await Popup.Show("A new version of launcher has been released. Please update your launcher! Do you want to open download page?", PopupButton.YesNo, PopupIcon.Error);
					if (result)
					{
						RemoteServer.OpenForeignPageInBrowser("https://launcher-site.example/projects/download?id=wreckmp");
					}
					// Exits whether or not the user opens the page, so an outdated launcher never
					// goes further.
					Environment.Exit(0);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show($"Unable to check for launcher update. \n\nError details: {ex.GetType()}: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				RemoteServer.serversReachable = false;
			}
		}

		private void EnableUpdateButton()
		{
			runGameBtnGroup.Visibility = Visibility.Hidden;
			loading.Visibility = Visibility.Visible;
			// A null installed version shows an error and leaves the version label and the update
			// button unchanged.
			if (installer.installedVersion == null)
            {
				Popup.Show("WreckMP version is null", PopupButton.Ok, PopupIcon.Error);
            }
            else
            {
				UpdateVersionString(installer.installedVersion);
				// The versions are compared as strings, so any difference shows UPDATE; for
				// example, installed "1.2" against latest "1.3".
				updateBtn.Visibility = (installer.latestWreckMPVersion != installer.installedVersion) ? Visibility.Visible : Visibility.Hidden;
			}
			runGameBtnGroup.Visibility = Visibility.Visible;
			loading.Visibility = Visibility.Hidden;
		}

		private void UpdateVersionString(string WreckMPVersion)
		{
			// A null version leaves the mod line blank; the launcher line is always filled.
			verStr.Content = WreckMPVersion != null ? $"Ver. {WreckMPVersion}" : "";
			launcherVerStr.Content = $"Launcher Ver. {launcherVersion}";
		}

		private async Task LoadUpdateNotes()
		{
			// The offline placeholder replaces any changelog shown earlier.
			if (!RemoteServer.serversReachable)
			{
				updateNotes.Inlines.Clear();
				updateNotes.Inlines.Add(new Run("(-.-)Zzz..."));
				updateNotes.Inlines.Add(new LineBreak());
				updateNotes.Inlines.Add(new LineBreak());
				updateNotes.Inlines.Add(new Run("Unable to connect to the servers, please try again later"));
				updateNotes.Inlines.Add(new LineBreak());
				updateNotes.Inlines.Add(new LineBreak());
				updateNotes.Inlines.Add(new Run("(-.-)Zzz..."));
				return;
			}

			var changelogText = await RemoteServer.GetChangelog(installer.usingEAbranch);
			// The old notes are cleared only after the fetch, so they stay visible while the
			// download runs.
			updateNotes.Inlines.Clear();
			if (string.IsNullOrEmpty(changelogText))
			{
				return;
			}
			// A line starting with '-' is a plain bullet. Any other line, blank ones included,
			// becomes a grey underlined heading with an extra blank line before it. For example,
			// "v1\n- a\n- b\nv2" gives v1, a, b, a blank line, then v2.
			var lines = changelogText.Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				// The length test comes first because indexing an empty line would throw.
				bool special = (lines[i].Length == 0 || lines[i][0] != '-');
				if (i > 0)
				{
					updateNotes.Inlines.Add(new LineBreak());
					if (special) updateNotes.Inlines.Add(new LineBreak());
				}
				var newLine = new Run(lines[i]);
				if (special)
				{
					newLine.FontSize = 12;
					newLine.Foreground = new SolidColorBrush(new Color() { R = 160, G = 160, B = 160, A = byte.MaxValue });
					newLine.TextDecorations.Add(TextDecorations.Underline);
				}
				updateNotes.Inlines.Add(newLine);
			}
		}

		private void SetWelcomeString()
        {
			welcomeText.Content = "Welcome " + Login.username;
			// The developer tag takes precedence: a developer with supporter access sees only the
			// developer tag.
			if (installer.isDeveloper)
            {
				welcomeText.Content += " [DEVELOPER MODE]";
            }
            else if (installer.hasEAaccess)
            {
				welcomeText.Content += ", thank you for supporting us!";
			}
        }
		
		/// <summary>
		/// Called only from the transparent strip across the top, which acts as the title bar of
		/// the borderless window. DragMove is valid only while the left button is down.
		/// </summary>
		private void appBorder_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
				DragMove();
		}

		private async void installBtn_Click(object sender, RoutedEventArgs e)
		{
			installBtn.Visibility = Visibility.Hidden;
			loading.Visibility = Visibility.Visible;
			bool success = false;
			if (RemoteServer.serversReachable)
            {
				success = await DownloadAndInstall();
			}
            else
            {
				// Offline, the installer falls back to the manual update package.
				success = await installer.TriggerManualUpdatePackage();
			}
			// On success, the play group and the uninstall button replace the install button. On
			// failure, the install button comes back.
			if (success)
            {
				loading.Visibility = Visibility.Hidden;
				runGameBtnGroup.Visibility = Visibility.Visible;
				uninstallBtn.Visibility = Visibility.Visible;
				ScaleChangelog();
            }
            else
            {
				loading.Visibility = Visibility.Hidden;
				installBtn.Visibility = Visibility.Visible;
			}
		}

		private async void updateBtn_Click(object sender, RoutedEventArgs e)
		{
			// Does nothing offline. If the install fails, UPDATE stays visible so it can be tried
			// again.
			if (!RemoteServer.serversReachable)
				return;

			loading.Visibility = Visibility.Visible;
			runGameBtnGroup.Visibility = Visibility.Hidden;
			bool success = await DownloadAndInstall();
			if (success)
			{
				updateBtn.Visibility = Visibility.Hidden;
			}
			loading.Visibility = Visibility.Hidden;
			runGameBtnGroup.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Returns false at once when the beta branch is selected without access. A null download
		/// falls back to the manual package and returns that result; otherwise the bytes are
		/// installed from memory and the method returns true.
		/// </summary>
		private async Task<bool> DownloadAndInstall()
        {
			if (!installer.hasEAaccess && installer.usingEAbranch)
			{
				LaunchBetaNoAccess();
				return false;
			}

            // We have to download the WreckMP
            ToggleDownloadProgressLabel(true);
            // Seeds the timer so the first speed sample is measured from the start of the
            // download.
            lastDownloadUpdateTime = DateTime.Now;
			downloadProgressStr.Content = GetDownloadProgressLabelText("Downloading...", 0, 0, 0);
			// Wc_DownloadProgressChanged is passed as the progress callback and drives the bar and
			// the label.
			var bytes = await RemoteServer.DownloadWreckMP(installer.usingEAbranch, GetMachineGUID(), Wc_DownloadProgressChanged);
			if (bytes == null)
            {
				LoadingProgress = 0;
				ToggleDownloadProgressLabel(false);
				UpdateVersionString(installer.latestWreckMPVersion);
				return await installer.TriggerManualUpdatePackage();
			}
			else
			{
				// Install from the downloaded bytes
				using (var wr = new MemoryStream(bytes))
				{
					downloadProgressStr.Content = GetDownloadProgressLabelText("Installing...", bytes.Length, bytes.Length, lastDownloadSpeed);
					installer.Install(wr);
					UpdateVersionString(installer.latestWreckMPVersion);
					SetWelcomeString();
					LoadingProgress = 0;
					ToggleDownloadProgressLabel(false);
					return true;
				}
			}
		}

		private string GetDownloadProgressLabelText(string prefix, long downloaded, long total, long speed)
        {
			// For example, 1,500,000 of 20,000,000 bytes gives "Downloading...   |   1.5 MB / 20
			// MB".
			return $"{prefix}   |   {BytesToString(downloaded)} / {BytesToString(total)}";
        }

        private readonly string[] byteNotations = new string[] { "B", "kB", "MB", "GB" };
		/// <summary>
		/// Divides by 1000 rather than 1024 and rounds to one decimal. For example, 1,234,567 bytes
		/// becomes 1234.567 kB, then 1.234567 MB, shown as "1.2 MB", while 999 stays "999 B".
		/// </summary>
		private string BytesToString(long bytes)
        {
			double bytesConv = bytes;
			int curNotation = 0;
			while (curNotation < byteNotations.Length)
			{
				if (bytesConv < 1000)
					break;
				else
				{
					bytesConv /= 1000;
					curNotation++;
				}
			}
			return $"{Math.Round(bytesConv, 1)} {byteNotations[curNotation]}";
		}

        private void ToggleDownloadProgressLabel(bool enable)
        {
            downloadProgressStr.Visibility = enable ? Visibility.Visible : Visibility.Hidden;
			// A negative bottom margin of 10 while progress shows makes the next label overlap by
			// 10 pixels, tightening the stack.
			launcherVerStr.Margin = new Thickness() { Bottom = enable ? -10 : 0 };
        }

		/// <summary>
		/// State shared between progress events: the previous byte count, the previous time and the
		/// last computed speed.
		/// </summary>
		private long lastDownloadAmount;
		private long lastDownloadSpeed;
		private DateTime lastDownloadUpdateTime;
        /// <summary>
        /// Speed is the bytes received since the last event divided by the seconds since then; for
        /// example, 500,000 bytes over 0.25 s gives 2,000,000 bytes/s. The bar is set to
        /// received/total, so 5 MB of 20 MB gives 0.25.
        /// </summary>
        private void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
			var downloadedDiff = e.BytesReceived - lastDownloadAmount;
			lastDownloadAmount = e.BytesReceived;

			var elapsed = (DateTime.Now - lastDownloadUpdateTime).TotalSeconds;
			lastDownloadUpdateTime = DateTime.Now;

			lastDownloadSpeed = (long)(downloadedDiff / elapsed);

			LoadingProgress = (double)e.BytesReceived / e.TotalBytesToReceive;
			downloadProgressStr.Content = GetDownloadProgressLabelText("Downloading...", e.BytesReceived, e.TotalBytesToReceive, lastDownloadSpeed);
        }

        private async void runGameBtn_Click(object sender, RoutedEventArgs e)
		{
			// Beta without access can only be viewed, never launched.
			if (!installer.hasEAaccess && installer.usingEAbranch)
            {
				LaunchBetaNoAccess();
				return;
            }

			loading.Visibility = Visibility.Visible;
			runGameBtnGroup.Visibility = Visibility.Hidden;
			// Inserted before the game starts and reverted after its process exits, or when it
			// doesn't start.
			installer.InsertDoorstopConfig();
			
			// start the game
			string path = $"steam://rungameid/{Util.SteamAppId}/";
			using var steamStart = new Process
			{
				StartInfo = new ProcessStartInfo(path)
				{
					UseShellExecute = true
				},
				EnableRaisingEvents = true
			};
			steamStart.Start();

			// Try to get the msc process
			Process[] msc = new Process[] { };
			int timer = 0;
			while (msc.Length == 0)
			{
				// 300 * 1000 / 100 = 3000 polls of at least 100 ms each, about five minutes,
				// before the buttons are restored.
				if (timer == (300 * 1000 / 100))
				{
					await Popup.Show("The game didn't start in 5 minutes", PopupButton.Ok, PopupIcon.Error);
					installer.RevertDoorstopConfig();
					loading.Visibility = Visibility.Hidden;
					runGameBtnGroup.Visibility = Visibility.Visible;
					return;
				}
				// Every instance found in the first successful poll is tracked; instances started
				// later are not watched.
				msc = Process.GetProcessesByName("mysummercar");
				timer++;
				await Task.Delay(100);
			}
			timer = 0;
			WindowState = WindowState.Minimized;
			// The buttons are reset while the window is hidden, so it comes back ready to use.
			Hide();
			loading.Visibility = Visibility.Hidden;
			runGameBtnGroup.Visibility = Visibility.Visible;
			bool exited = false;
			// Checks once a second until every tracked process has exited.
			while (!exited)
			{
				exited = true;
				foreach (var m in msc)
				{
					if (!m.HasExited)
						exited = false;
				}
				await Task.Delay(1000);
			}
			foreach (var m in msc) m.Dispose();
			installer.RevertDoorstopConfig();
			RevertSave();
			// The report dialog appears only when the installed version equals the latest one.
			if (installer.installedVersion == installer.latestWreckMPVersion)
			{
				await modlistProvider.ShowGameReportDialog();
			}
			Show();
			WindowState = WindowState.Normal;
		}

		/// <summary>
		/// async void, so callers carry on at once while the popup is open; a yes opens the
		/// supporter page.
		/// </summary>
		public static async void LaunchBetaNoAccess()
        {
			var result = await Popup.Show("You can't play the Beta branch because it's locked, you can only view its changelog. Please consider becoming a Patron of Solberel Development to unlock the Beta branch. Do you wish to open Solberel Development Patreon page?", PopupButton.YesNo, PopupIcon.Error);
			if (result)
            {
				RemoteServer.OpenForeignPageInBrowser("https://www.patreon.com/example_creator");
            }
		}

		private void RevertSave()
        {

			// The save folder is built as the roaming AppData path plus "/../LocalLow/…". Each
			// .bak file overwrites its .txt and is then deleted, so a second call does nothing,
			// and a missing backup is skipped.
			string saveFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/../LocalLow/Amistech/My summer car";
			if (File.Exists(saveFolder + "/defaultES2file.bak"))
			{
				File.Copy(saveFolder + "/defaultES2file.bak", saveFolder + "/defaultES2file.txt", true);
				File.Delete(saveFolder + "/defaultES2file.bak");
			}
			if (File.Exists(saveFolder + "/items.bak"))
			{
				File.Copy(saveFolder + "/items.bak", saveFolder + "/items.txt", true);
				File.Delete(saveFolder + "/items.bak");
			}
		}

		private void aboutBtn_Click(object sender, RoutedEventArgs e)
        {
            RemoteServer.OpenForeignPageInBrowser("https://launcher-site.example/projects/view?id=WreckMP");
        }

		private async void branchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The branch is always applied to the installer, but it is saved to LauncherConfig
			// only for Stable or when the user has access.
			if (!this.IsLoaded) return; // This gets called before loading

			installer.usingEAbranch = (branchComboBox.SelectedIndex == 1);
			if (!installer.usingEAbranch || installer.hasEAaccess)
			{
				LauncherConfig.SelectedBranch = branchComboBox.SelectedIndex;
			}
			if (RemoteServer.serversReachable)
			{
				loading.Visibility = Visibility.Visible;
				runGameBtnGroup.Visibility = Visibility.Hidden;
				installBtn.Visibility = Visibility.Hidden;
				await LoadUpdateNotes();
				// Reloaded after the notes so that isInstalled and the versions match the new
				// branch before the buttons are chosen.
				await installer.LoadRemoteFields();
				if (installer.isInstalled)
				{
					EnableUpdateButton();
				}
				else
				{
					loading.Visibility = Visibility.Hidden;
					installBtn.Visibility = Visibility.Visible;
				}
			}
		}

		private async void loginBtn_Click(object sender, RoutedEventArgs e)
        {
			if (!RemoteServer.serversReachable)
			{
				await Popup.Show("Unable to login when the servers are unreachable. Please try again later.", PopupButton.Ok, PopupIcon.Error);
				return;
			}

			// The overlay blocks the window until Login_done hides it.
			launcherBlocker.Visibility = Visibility.Visible;
			loginHelper.StartServer();
		}

		/// <summary>
		/// The overlay is always removed. A null id or token leaves the login state unchanged with
		/// no message; Activate brings the window back in front of the browser.
		/// </summary>
		private async void Login_done(ulong? u, string t)
        {
			launcherBlocker.Visibility = Visibility.Hidden;
			if (u != null && t != null)
			{
				Activate();
				await Login.IssueLogin(u.Value, t);
				if (Login.loggedIn)
				{
					SetWelcomeString();
				}
                else
                {
					welcomeText.Content = "Welcome! (Not logged in)";
				}

				loginBtn.Visibility = (Login.loggedIn ? Visibility.Hidden : Visibility.Visible);
				logoutBtn.Visibility = (!Login.loggedIn ? Visibility.Hidden : Visibility.Visible);
			}
		}

		private void uninstallBtn_Click(object sender, RoutedEventArgs e)
		{
			runGameBtnGroup.Visibility = uninstallBtn.Visibility = Visibility.Hidden;
			loading.Visibility = Visibility.Visible;
			// Runs synchronously on the UI thread before the buttons swap.
			installer.Uninstall();
			loading.Visibility = Visibility.Hidden;
			installBtn.Visibility = Visibility.Visible;
			ScaleChangelog();
		}

		private async void logoutBtn_Click(object sender, RoutedEventArgs e)
		{
			// Through BadLogin, logging out also deletes the auth file and uninstalls an installed
			// mod, without the outdated-login popup.
			BadLogin(true, false);
			if (!installer.isInstalled)
			{
				runGameBtnGroup.Visibility = uninstallBtn.Visibility = Visibility.Hidden;
				installBtn.Visibility = Visibility.Visible;
				ScaleChangelog();
			}
			logoutBtn.Visibility = Visibility.Hidden;
			loginBtn.Visibility = Visibility.Visible;
			welcomeText.Content = "Welcome! (Not logged in)";
			await Popup.Show("Successfully logged out!", PopupButton.Ok, PopupIcon.Info);
		}

		private async void Logo_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// A logo click with left Ctrl and left Shift held sets the debug download flag, which
			// nothing in this class clears.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
			{
				await Popup.Show("Switched download port to 3333", PopupButton.Ok, PopupIcon.Info);
				RemoteServer.downloadUseDebugUrl = true;
			}
		}
		public static Color lerpColor(Color a, Color b, float t)
		{
			// Clamps t to [0,1] and blends each channel linearly, dropping alpha so the result is
			// opaque. For example, red 0 to 200 at t = 0.25 gives 50.
			if (t < 0.0f) t = 0.0f; else if (t > 1.0f) t = 1.0f;
			return Color.FromRgb(
				(byte)(a.R + (b.R - a.R) * t),
				(byte)(a.G + (b.G - a.G) * t),
				(byte)(a.B + (b.B - a.B) * t));
		}
		private async Task animateLoadingTask()
		{
			float time = 0.0f;
			// About 30 frames a second using integer milliseconds (33). Each dot lags the previous
			// one by 0.125 of a cycle, and one cycle spans about one unit of time.
			const int dt = 1000 / 30;
			var els = new Ellipse[] { loadingE1, loadingE2, loadingE3, };
			while (animateLoading)
			{
				for (int i = 0; i < els.Length; i++)
				{
					float sinVal = MathF.Sin((time - 0.125f * i) * 2 * MathF.PI);
					// Clamping the negative half of the sine keeps each dot at its minimum size
					// for half of every cycle.
					if (sinVal < 0) sinVal = 0;
					// Invoke is synchronous, so i still holds the current index when the lambda
					// runs.
					Dispatcher.Invoke(() =>
					{
						els[i].Width = els[i].Height = minLoadingEr + sinVal * (maxLoadingEr - minLoadingEr);
					});
				}
				time += dt / 1000.0f;
				await Task.Delay(dt);
			}
			// Puts every dot back to its minimum size once the loop stops.
			for (int i = 0; i < els.Length; i++)
			{
				Dispatcher.Invoke(() =>
				{
					els[i].Width = els[i].Height = minLoadingEr;
				});
			}
		}

		public static string GetMachineGUID()
		{
			// Read from the local-machine registry and sent with download requests. A null value
			// shows an error and exits the process.
			var machineGuid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null);
			if (machineGuid == null)
			{
				MessageBox.Show("Machine GUID is null.", "Fatal error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}
			return machineGuid.ToString();
		}
	}
}

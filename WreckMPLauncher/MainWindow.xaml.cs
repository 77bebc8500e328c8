using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WreckMPLauncher;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
	public static MainWindow Instance { get; private set; }

	public static string serverUrl => LauncherConfig.Instance.serverUrl;

	/// <summary>
	/// 1 while a forced update or a verification reinstalls the package, and 1 once one has finished.
	/// </summary>
	public int update_process_forced = 0;
	public int update_process_completed = 0;

	public MainWindow()
	{
		Instance = this;
		InitializeComponent();

		// The start window shows while the poster fades in, then hands over to the sign-in.
		ContentRendered += async (s, e) =>
		{
			await Task.Delay(1000);
			new Login(new MainLauncher()).Show();
			Close();
		};
	}

	/// <summary>
	/// Shows the state of the update process, with its progress in percent, on the launcher's alert line.
	/// </summary>
	public void Update(int progress)
	{
		MainLauncher.Instance.Alert.Text = update_process_forced == 1 ? $"Updating... {progress}%"
			: update_process_completed == 1 ? "Update complete." : "";
	}

	public static string GetSHA512Hash(string input)
	{
		return Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(input))).ToLower();
	}
}

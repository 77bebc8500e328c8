using Microsoft.Win32;
using System.Diagnostics;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using System.Windows.Media;
using System.Linq.Expressions;
using System.Text.Json.Serialization;

namespace WreckMPLauncher;

/// <summary>
/// Interaction logic for MainLauncher.xaml
/// </summary>
public partial class MainLauncher : Window
{
	public static bool serversOn = false;

	public static async Task CheckIfLauncherUpdated()
	{
		try
		{
			HttpClient client = new();

			var response = await client.GetAsync(MainWindow.serverUrl + $"launcher_hash");

			if (response.StatusCode != System.Net.HttpStatusCode.OK)
				return;

			var result = await response.Content.ReadAsStringAsync();
			var resultjson = JsonDocument.Parse(result).RootElement;

			string currentFileHash = MainWindow.GetFileSHA256Hash(Environment.ProcessPath);

			if (resultjson.GetProperty("hash").ToString().ToLower() != currentFileHash.ToLower())
			{
				response = await client.GetAsync(MainWindow.serverUrl + $"download_launcher?url=true&debug=false");

				if (response.StatusCode != System.Net.HttpStatusCode.OK)
					return;

				result = await response.Content.ReadAsStringAsync();
				resultjson = JsonDocument.Parse(result).RootElement;
			}
		}
		catch (Exception ex)
		{
			Debug.WriteLine(ex.Message);
			return;
		}
	}
	public static Color lerpColor(Color a, Color b, float t)
	{
		return new Color()
		{
			R = (byte)(a.R + (b.R - a.R) * t),
			G = (byte)(a.G + (b.G - a.G) * t),
			B = (byte)(a.B + (b.B - a.B) * t),
			A = (byte)(a.A + (b.A - a.A) * t)
		};

	}

	public static string GetDeviceUUID()
	{
		if (OperatingSystem.IsWindows())
		{
			var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
			if (key == null)
				return Guid.NewGuid().ToString();

			var machineGuid = key.GetValue("MachineGuid");

			if (machineGuid == null)
				return Guid.NewGuid().ToString();

			return MainWindow.GetSHA512Hash(machineGuid.ToString() ?? Guid.NewGuid().ToString());
		}

		var networkInterfaceWhichIsntWindows = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet).FirstOrDefault();

		if (networkInterfaceWhichIsntWindows == null)
			return Guid.NewGuid().ToString();

		return MainWindow.GetSHA512Hash(networkInterfaceWhichIsntWindows.GetPhysicalAddress().ToString());
	}
}

/*
 * Builds a device id by hashing a machine identifier with MainWindow.GetSHA512Hash, or returns a
 * random GUID when no identifier can be read.
 */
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

	public static string GetDeviceUUID()
	{
		if (OperatingSystem.IsWindows())
		{
			// On Windows the identifier is the MachineGuid value under
			// HKLM\SOFTWARE\Microsoft\Cryptography. The fallback GUIDs are not hashed and differ
			// on every call.
			using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
			if (key == null)
				return Guid.NewGuid().ToString();

			var machineGuid = key.GetValue("MachineGuid");

			if (machineGuid == null)
				return Guid.NewGuid().ToString();

			return MainWindow.GetSHA512Hash(machineGuid.ToString() ?? Guid.NewGuid().ToString());
		}

		// Elsewhere the first Ethernet interface's MAC address is hashed.
		var networkInterfaceWhichIsntWindows = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet).FirstOrDefault();

		if (networkInterfaceWhichIsntWindows == null)
			return Guid.NewGuid().ToString();

		return MainWindow.GetSHA512Hash(networkInterfaceWhichIsntWindows.GetPhysicalAddress().ToString());
	}
}

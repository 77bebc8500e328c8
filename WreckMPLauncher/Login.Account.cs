/*
 * Saves the account login to a local auth file and asks the launcher's web API about the device
 * tied to that account. WriteAuthFile and ReadAuthFile are a round trip: the LoginResponse, fields
 * included, is stored as Base64 text of its JSON. The three network methods send their values as
 * query parameters to MainWindow.serverUrl and read a plain-text body.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text.Json;
using System.IO;
using System.Net.Http.Json;
using Microsoft.Win32;

namespace WreckMPLauncher;

/// <summary>
/// Interaction logic for Login.xaml
/// </summary>
public partial class Login : Window
{
	public static void WriteAuthFile(LoginResponse login)
	{
		// The folder of authFilePath is created first, because File.WriteAllText does not create
		// missing directories.
		if (!Directory.Exists(Path.GetDirectoryName(authFilePath)))
			Directory.CreateDirectory(Path.GetDirectoryName(authFilePath));

		File.WriteAllText(authFilePath, Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(login, new JsonSerializerOptions { IncludeFields = true })));
	}

	public static LoginResponse ReadAuthFile()
	{
		LoginResponse? login;

		// A missing file gives a default LoginResponse instead of null, and so does JSON that
		// deserializes to null.
		if (!File.Exists(authFilePath))
			return new LoginResponse();

		login = JsonSerializer.Deserialize<LoginResponse>(Convert.FromBase64String(File.ReadAllText(authFilePath)), new JsonSerializerOptions { IncludeFields = true });

		if (login == null)
			return new LoginResponse();

		return login.Value;
	}

	public static async Task<string?> GetDeviceUUIDByAccount(LoginResponse auth)
	{
		using HttpClient client = new();

		using var response = await client.GetAsync(MainWindow.serverUrl + $"device?token={auth.token}&uuid={auth.uuid}");

		// The response body is returned as the device id; any status other than 200 OK gives null.
		if (response.StatusCode != System.Net.HttpStatusCode.OK)
			return null;

		return await response.Content.ReadAsStringAsync();
	}

	public static async Task<bool> SetDeviceUUIDByAccount(LoginResponse auth, string? deviceuuid)
	{
		using HttpClient client = new();

		using var response = await client.PostAsync(MainWindow.serverUrl + $"device?uuid={auth.uuid}&token={auth.token}&deviceuuid={deviceuuid}", null);

		if (response.StatusCode != System.Net.HttpStatusCode.OK)
			return false;

		string result = await response.Content.ReadAsStringAsync();
		// Success needs a 200 status and a body that is exactly the text true.
		return result == "true";
	}

	public static async Task<bool> UserHasAccessToEA(string deviceuuid)
	{
		using var client = new HttpClient();

		using var response = await client.GetAsync(MainWindow.serverUrl + $"launcher_access?device={deviceuuid}");
		if (response.StatusCode != System.Net.HttpStatusCode.OK)
			return false;

		var result = await response.Content.ReadAsStringAsync();
		return result == "true";
	}
}

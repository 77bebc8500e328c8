using System.IO;
using System.Text.Json;

namespace WreckMPLauncher
{
	/// <summary>
	/// Represents the configuration for the launcher. (mainly just a wrapper for accessing options in code)
	/// </summary>
	public partial class LauncherConfig
	{
		public static LauncherConfig Instance { get; private set; } = new LauncherConfig();

		public string serverUrl { get; set; } = "https://launcher-api.example/";
		public bool usingNewAPI { get; set; } = true;

		/// <summary>
		/// Loads the configuration from the configuration file.
		/// </summary>
		public static void Load()
		{
			var strConfig = File.ReadAllText("launcher/launcher.config");
			Instance = JsonSerializer.Deserialize<LauncherConfig>(strConfig);
		}


		/// <summary>
		/// Saves the configuration to the configuration file.
		/// </summary>
		public static void Save()
		{
			var strConfig = JsonSerializer.Serialize(Instance);
			File.WriteAllText("launcher/launcher.config", strConfig);
		}
	}
}

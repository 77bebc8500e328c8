namespace WreckMPLauncher
{
	/// <summary>
	/// The apps block of a Steam library folder: app id to the size Steam recorded for it.
	/// </summary>
	public class Apps<TKey, TValue> : Dictionary<TKey, TValue> where TKey : notnull
	{
	}

	/// <summary>
	/// The numbered library folders of Steam's libraryfolders.vdf.
	/// </summary>
	public class LibraryFolders<TKey, TValue> : Dictionary<TKey, TValue> where TKey : notnull
	{
	}
}

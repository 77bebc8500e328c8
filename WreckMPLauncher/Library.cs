/*
 * A Library holds library folders; each folder pairs a path with its apps.
 */
namespace WreckMPLauncher
{
	public class LibraryFolder
	{
		public string path { get; set; }
		public Apps<string, string> apps { get; set; }
	}

	public class Library
	{
		public LibraryFolders<int, LibraryFolder> libraryfolders { get; set; }
	}
}

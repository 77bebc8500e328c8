namespace WreckMPLauncher
{
	public struct DownloadUpdateResponse
	{
		public Buffer file;

		public int exitCode;

		public struct Buffer
		{
			public IEnumerable<Byte> data;
		}
	}
}

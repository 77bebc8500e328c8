namespace WreckMPLauncher
{
	internal static partial class ByteArrayExtensions
	{
		/// <summary>
		/// Sets a single bit at a specified index; the setter twin of GetBit.
		/// </summary>
		/// <param name="bytearray">The byte array</param>
		/// <param name="bit">The specified index</param>
		/// <param name="value">The value the bit takes</param>
		public static void SetBit(this byte[] bytearray, long bit, bool value)
		{
			if (value)
				bytearray[bit / 8] |= (byte)(1 << (int)(bit % 8));
			else
				bytearray[bit / 8] &= (byte)~(1 << (int)(bit % 8));
		}
	}
}

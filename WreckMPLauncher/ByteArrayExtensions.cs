namespace WreckMPLauncher
{
	/// <summary>
	/// Class used to extend the byte array object with these methods
	/// </summary>
	internal static partial class ByteArrayExtensions
	{
		/// <summary>
		/// Encode's a byte array with given data and/or returns byte array of encoded data.
		/// </summary>
		/// <param name="cleardata">Data byte array which is the data that will be encoded. </param>
		/// <param name="password">Password byte array to be used in the encoding process. Result is unreadble without this exact password. </param>
		/// <returns>Encoded byte array which requires the input password array to parse. </returns>
		public static byte[] Encode(this byte[] cleardata, byte[] password)
		{
			for (var bit = 0L; bit < cleardata.LongLength * 8; bit++)
				cleardata.SetBit(bit, cleardata.GetBit(bit) ^ password.GetBit(bit));

			return cleardata;
		}

		/// <summary>
		/// Decodes an encrypted byte array using the same password used to encrypt it. 
		/// </summary>
		/// <param name="cryptdata">Encrypted byte array to be decoded. Returns previously encoded data that you want unencrypted. </param>
		/// <param name="password">Password byte array that is exactly the same as the one that was used to encrypt the data in the first place. </param>
		/// <returns>Decoded byte array which is exactly the same as the cleaddata array, provided the same password was used to encode and decode. </returns>
		public static byte[] Decode(this byte[] cryptdata, byte[] password)
		{
			for (var bit = 0L; bit < cryptdata.LongLength * 8; bit++)
				cryptdata.SetBit(bit, cryptdata.GetBit(bit) ^ password.GetBit(bit));

			return cryptdata;
		}

		/// <summary>
		/// Gets a single bit at a specified index
		/// </summary>
		/// <param name="bytearray">The byte array</param>
		/// <param name="bit">The specified index</param>
		/// <returns>The value of the bit at the bit index</returns>
		public static bool GetBit(this byte[] bytearray, long bit)
		{
			return (bytearray[bit / 8] & (1 << (int)(bit % 8))) != 0;
		}
	}
}

namespace com.melsabex.diagnos.cmp.directives.placeholder
{
	/// <summary>
	/// Readers for directive text that may hold characters outside the platform's default
	/// encoding.
	/// </summary>
	public sealed class ExtendedCharacterEncoding
	{
		private ExtendedCharacterEncoding()
		{
		}

		/// <summary>
		/// A reader decoding the stream as UTF-8; a leading byte order mark is skipped.
		/// </summary>
		public static System.IO.StreamReader getUTF8InputStreamReader(System.IO.Stream input)
		{
			return new System.IO.StreamReader(input, new System.Text.UTF8Encoding(false), true);
		}
	}
}

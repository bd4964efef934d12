/*
 * Converts a long to eight bytes and reads a whole stream into a byte array.
 */
namespace com.melsabex.rave.utils
{
	public class Utilities
	{
		
		public static sbyte[] toByteArray(long foo)
		{
			return toByteArray(foo, new sbyte[8]);
		}
		
		private static sbyte[] toByteArray(long foo, sbyte[] array)
		{
			for (int i = 0; i < array.Length; i++)
			{
				// Little-endian: byte i holds bits 8i to 8i+7, so 0x0102 gives 02, 01 and then six
				// zero bytes.
				array[i] = unchecked((sbyte) ((foo >> (i * 8)) & 0xFF));
			}
			return array;
		}
		
		public static sbyte[] toByteArray(System.IO.Stream inStream)
		{
			try
			{
				System.IO.MemoryStream baos = new System.IO.MemoryStream();
				
				sbyte[] buffer = new sbyte[1024];
				int n;
                n = SupportClass.ReadInput(inStream, buffer, 0, buffer.Length);
                // Reads in 1024-byte chunks until ReadInput returns zero or less, writing only the
                // first n bytes of each.
                while (n > 0)
				{
                    baos.Write(SupportClass.ToByteArray(buffer), 0, n);
                    n = SupportClass.ReadInput(inStream, buffer, 0, buffer.Length);
				}

                return SupportClass.ToSByteArray(baos.ToArray());
			}
			finally
			{
				// The stream is closed even when reading fails, so the caller must not reuse it.
				inStream.Close();
			}
		}
	}
}

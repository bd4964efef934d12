/*
 * Reads the raw bytes of a type's class resource through the system class loader, and decodes
 * big-endian integers from byte arrays. The public getBytesForClass passes straight to
 * getBytesForClassUsingClass. That method builds a resource path from the type's full name, opens
 * the stream and hands it to the private reader, which copies it in 2048-byte blocks up to a block
 * limit.
 */
using System;
using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
namespace com.melsabex.introscope.api.instrument.dynamic
{
	public class DynamicInstrumentationUtil
	{
		private static System.String kDotSeparator = ".";
		private static System.String kJarSeparator = "/";
		private static System.String kClassExtension = ".class";

		public const int CLASS_MAGIC = unchecked((int) 0xCAFEBABE);//This has to be int as that is how it is being read below using the method DynamicInstrumentationUtil.byteArrayToInt

		public static sbyte[] getBytesForClass(Type cls, int limit, IModuleFeedbackChannel feedback)
		{
			return getBytesForClassUsingClass(cls, limit, feedback);
		}

		public static sbyte[] getBytesForClassUsingClass(Type cls, int limit, IModuleFeedbackChannel feedback)
		{
			feedback.debug("getting bytes for class -" + cls.FullName);
			System.IO.Stream stream = null;
			ClassLoaderGlue cl = ClassLoaderGlue.getSystemClassLoader();
			// Dots become slashes and .class is appended, so a full name A.B.C is looked up as
			// A/B/C.class.
			System.String resourcePath = cls.FullName.Replace(kDotSeparator, kJarSeparator) + kClassExtension;
			feedback.debug("searching for path -" + resourcePath);
			try
			{
				stream = cl.getResourceAsStream(resourcePath);
				// A missing resource ends as an IOException. The finally block still runs, and the
				// empty catch absorbs its Close call on the null stream.
				if (stream == null) throw new System.IO.IOException("input stream null");

				sbyte[] returnArray = DynamicInstrumentationUtil.getBytesForClass(stream, limit, feedback);

				return returnArray;
			}
			finally
			{
				try
				{
					stream.Close();
				}
				catch (System.Exception)
				{
				}
			}
		}


		public static int byteArrayToInt(sbyte[] b, int offset)
		{
			int value = 0;
			for (int i = 0; i < 4; i++)
			{
				int shift = (4 - 1 - i) * 8;
				// Masking with 0xFF keeps a negative sbyte from sign-extending. Bytes 01 02 03 04
				// at the offset give 0x01020304, with the first byte most significant.
				value += (b[i + offset] & 0x000000FF) << shift;
			}
			return value;
		}


		private static sbyte[] getBytesForClass(System.IO.Stream is_Renamed, int classFileSizeLimit, IModuleFeedbackChannel feedback)
		{
			System.IO.MemoryStream @out = null;
			try
			{
				@out = new System.IO.MemoryStream();
				byte[] byteBuf = new byte[2048];
				int totalBytesRead = 0;
				int i = is_Renamed.Read(byteBuf, 0, byteBuf.Length);
				while (i > 0)
				{
					// The limit counts 2048-byte blocks, not bytes, so dividing it by 512 gives
					// megabytes. The check runs before each write, so up to limit+1 blocks are
					// kept and the next block makes the method return null.
					if (totalBytesRead > classFileSizeLimit)
					{
						feedback.debug("Cannot read Class File bigger than configured size - " + (classFileSizeLimit / 512) + "MB");
						return null;
					}
					@out.Write(byteBuf, 0, i);
					totalBytesRead++;
					i = is_Renamed.Read(byteBuf, 0, byteBuf.Length);
				}
			}
			finally
			{
				try
				{
					is_Renamed.Close();
				}
				catch (System.Exception)
				{
				}
			}

			sbyte[] returnValue = SupportClass.ToSByteArray(@out.ToArray());
			feedback.debug("returning byte array of length ->" + returnValue.Length);
			return returnValue;
		}
	}
}

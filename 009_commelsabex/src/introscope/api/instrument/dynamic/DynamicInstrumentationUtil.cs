/*
 * Reads the class-file bytes of a loaded type. The type's full name is turned into a resource
 * path, the system class loader glue opens that resource as a stream, and the private reader
 * copies it into memory in reads of up to 2048 bytes. A caller-supplied cap on the number of reads
 * makes the reader return null; a missing resource raises IOException.
 */
using System;
using System.IO;

namespace com.melsabex.introscope.api.instrument.dynamic
{
	using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;


	/// <summary>
	/// <class>A helper class to read the class file content of a type</class>
	/// </summary>
  public class DynamicInstrumentationUtil
  {
    /// <summary>
    /// Dots become slashes and the extension is appended, so "a.b.C" maps to "a/b/C.class".
    /// </summary>
    private static string kDotSeparator = ".";
    private static string kJarSeparator = "/";
    private static string kClassExtension = ".class";

    /// <summary>
    /// The hex literal exceeds int.MaxValue, so unchecked keeps its bit pattern as a negative int,
    /// the same value byteArrayToInt yields for those four bytes.
    /// </summary>
    public const int CLASS_MAGIC = unchecked((int) 0xCAFEBABE);

    public static sbyte[] getBytesForClass(Type cls, int limit, IModuleFeedbackChannel feedback)
{
return getBytesForClassUsingClass(cls, limit, feedback);
}

    public static sbyte[] getBytesForClassUsingClass(Type cls, int limit, IModuleFeedbackChannel feedback)
    {
      feedback.debug("getting bytes for class -" + cls.FullName);

      Stream @is = null;
      ClassLoaderGlue loader = null;
      string path;
      loader = ClassLoaderGlue.getSystemClassLoader();
      path = (cls.FullName.Replace(kDotSeparator, kJarSeparator)) + kClassExtension;
      feedback.debug("searching for path -" + path);
      try
      {
        @is = loader.getResourceAsStream(path);
        if (@is == null)
        {
          // The finally block then calls Close on a null stream; that NullReferenceException is
          // swallowed there, so this IOException reaches the caller.
          throw new IOException("input stream null");
        }
        else
        {
          sbyte[] ret = getBytesForClass(@is, limit, feedback);

          return ret;
        }
      }
      finally
      {
        try
        {
          @is.Close();
        }
        catch (Exception)
        {
        }
      }
    }

    public static int byteArrayToInt(sbyte[] b, int offset)
{
int value = 0;
for (int i = 0;i < 4;i++)
{
int shift = ((4 - 1) - i) * 8;
// Masking makes each signed byte unsigned before shifting by 24, 16, 8 and 0: bytes {0,0,1,2} give
// 258, and a byte of -1 adds 255 rather than -1.
value += (b[i + offset] & 0xFF) << shift;
}
return value;
}

    private static sbyte[] getBytesForClass(Stream @is, int classFileSizeLimit, IModuleFeedbackChannel feedback)
    {
      System.IO.MemoryStream bos = null;
      System.IO.Stream inputStream = @is;
      byte[] data = new byte[2048];
      int count;
      int numOfChunks = 0;

      try
      {
        bos = new System.IO.MemoryStream();

        count = inputStream.Read(data, 0, data.Length);
        while (count > 0)
        {
          // The limit counts reads, not bytes, and is checked before each write: with limit 3,
          // four reads are stored and a fifth non-empty read returns null, while int.MaxValue is
          // in practice never reached.
          if (numOfChunks > classFileSizeLimit)
          {
            feedback.debug("Cannot read Class File bigger than configured size - " + (classFileSizeLimit / 512) + "MB");
            return null;
          }
          bos.Write(data, 0, count);
          numOfChunks++;
          count = inputStream.Read(data, 0, data.Length);
        }
      }
      finally
      {
        try
        {
          @is.Close();
        }
        catch (Exception)
        {
        }
      }

      sbyte[] ret = SupportClass.ToSByteArray(bos.ToArray());
      feedback.debug("returning byte array of length ->" + ret.Length);
      return ret;
    }
  }
}

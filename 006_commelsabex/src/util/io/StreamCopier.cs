using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.util.io
{
	/// <summary> A class that shuttles a data from one .NET Stream to another.
	/// It copies the entire contents of one stream out to a destination 
	/// stream in a set number of bytes at a time.
	/// 
	/// </summary>
	public class StreamCopier
	{
		/// <summary>
		/// This is only the default buffer size; callers can pass their own chunkSize.
		/// </summary>
		private const int kChunkSize = 4096; // Writes out data in 4K chunks

		/// <summary> Copies data from one .NET Stream to another.  
		/// Note, that is does not close the streams afterward.
		/// 
		/// </summary>
		/// <param name="in_Renamed">Data will be copied from this Stream 
		/// 
		/// </param>
		/// <param name="out_Renamed">Data will be copied to this Stream 
		/// 
		/// </param>
        /// <exception cref="System.IO.IOException">When reading or writing fails.</exception>
		public static void  copy(System.IO.Stream in_Renamed, System.IO.Stream out_Renamed)
		{
			copy(in_Renamed, out_Renamed, kChunkSize);
		}
		
		/// <summary> Copies data from one .NET Stream to another.  It reads bytes in a 
        /// sequential manner from the specified .NET Stream and writes them to an ouput .NET 
		/// Stream, flushing after each chunk. It continues reading and writing for as long as the input Stream
		/// allows it to.  Once the .NET Stream has no more data, the method returns.
		/// A subsequent call to the copy method with the same input .NET Stream in the argument 
        /// list will return an empty result as the stream was exhausted in the previous call.
		/// 
		/// </summary>
		/// <param name="in_Renamed">Data will be copied from this Stream 
		/// 
		/// </param>
		/// <param name="out_Renamed">Data will be copied to this Stream 
		/// 
		/// </param>
		/// <param name="chunkSize">Indicates the number of bytes to be read and written 
        /// at a time.  The method reads and writes data this way until the input 
		/// Stream is exhausted.
		/// 
		/// </param>
        /// <exception cref="System.IO.IOException">When reading or writing fails.</exception>
		public static void  copy(System.IO.Stream in_Renamed, System.IO.Stream out_Renamed, int chunkSize)
		{
			sbyte[] buffer = new sbyte[chunkSize];
			int nBytesRead = 0;
			try
			{
				do 
				{
					// The end of input is signaled by -1. A chunkSize of 0 would make the buffer
					// empty.
					nBytesRead = SupportClass.ReadInput(in_Renamed, buffer, 0, buffer.Length);
					if (nBytesRead != - 1)
					{
						// Only nBytesRead bytes are written, so a short final read does not emit
						// stale buffer contents. The sbyte buffer is converted to bytes before
						// writing.
						out_Renamed.Write(SupportClass.ToByteArray(buffer), 0, nBytesRead);
						// Flushing after each chunk pushes data out promptly, at the cost of a
						// flush per read.
						out_Renamed.Flush();
					}
				}
				while (nBytesRead != - 1);
			}
			catch (System.IO.EndOfStreamException)
			{
				// Do nothing, eos is thrown if the specified number of bytes aren't read
				// by the current input stream
			}
		}
		
		/// <summary> Copies data from a .NET StreamReader to a StringWriter.  It reads characters in a 
        /// sequential manner from the specified .NET StreamReader and writes them to the output 
		/// StringWriter. It continues reading and writing for as long as the input StreamReader
		/// allows it to.  Once the StreamReader has no more data, the writer is flushed and the method returns.
		/// A subsequent call to the copy method with the same input StreamReader in the argument 
        /// list will return an empty result as the stream was exhausted in the previous call.
		/// 
		/// </summary>
		/// <param name="in_Renamed">Data will be copied from this StreamReader 
		/// 
		/// </param>
		/// <param name="out_Renamed">Data will be copied to this StringWriter 
		/// 
		/// </param>
        /// <exception cref="System.IO.IOException">When reading or writing fails.</exception>
		public static void  copy(System.IO.StreamReader in_Renamed, System.IO.StringWriter out_Renamed)
		{
			char[] buffer = new char[kChunkSize];
			int nBytesRead = 0;
			do 
			{
				// The character copy uses the same -1 end-of-input rule.
				nBytesRead = InputStreamReaderGlue.read(in_Renamed, buffer, 0, buffer.Length);
				if (nBytesRead != - 1)
				{
					out_Renamed.Write(buffer, 0, nBytesRead);
				}
			}
			while (nBytesRead != - 1);
			// The writer is flushed once at the end instead of after each chunk, and the reader is
			// left open.
			out_Renamed.Flush();
		}
	}
}

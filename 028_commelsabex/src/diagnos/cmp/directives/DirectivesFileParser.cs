using System;
using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.io;
using com.melsabex.diagnos.cmp.directives.placeholder;


namespace com.melsabex.diagnos.cmp.directives
{	
	///<summary>
	///DirectivesFileParser is a utility class that is capable of reading
	///a directives file from disk and sending the pre-processed lines
	///to a directive file handler.
	///</summary>
    public class DirectivesFileParser
	{
        private DirectivesFileParser()
        {
        }

        ///<summary>
        ///parse(FileGlue, IDirectiveHandler) is a convenience method for parsing a directives file
        ///and sending the pre-processed lines directly to the handler.
        ///</summary>
        ///<param name="file">the file to load directives from</param>
        ///<param name="handler">the handler that handles each line (directive or text)</param>
        ///<exception cref="IOException">if there was an error reading from the stream</exception>
		public static void parse(FileGlue file, IDirectiveHandler handler)
		{
			parse(new System.IO.FileStream(file.getAbsolutePath(), System.IO.FileMode.Open, System.IO.FileAccess.Read), false, handler);
		}

        ///<summary>
        ///parse(Stream, Boolean, IDirectiveHandler) loads a directives file from a stream
        ///and sends the pre-processed lines directly to the handler.
        ///</summary>
        ///<param name="input">stream to load directives from</param>
        ///<param name="handler">the handler that handles each line (directive or text)</param>
        ///<exception cref="IOException">if there was an error reading from the stream</exception>
        public static void parse(System.IO.Stream input, Boolean forceUtf8, IDirectiveHandler handler)
		{
			// The reader takes over the stream and is always closed in the finally block, even
			// when the handler throws.
			System.IO.StreamReader reader = loadReader(input, forceUtf8);
			try
			{
				String line = null;
				//readerReadLine throws IOException for us
				while ((line = getLine(reader, handler)) != null)
				{
                    // Placeholders are resolved only on the line passed to the handler as a
                    // directive; the raw text line keeps them.
                    if (line.IndexOf(IPlaceHolderResolver_Fields.KPLACEHOLDER_PATTERN_STRING) != -1)
                    {
                        line = APlaceHolderResolver.getInstance().resolvePlaceHolder(line);
                    }
					handler.IDirectiveHandler_handleDirective(line);
				}
			}
			finally
			{
				// We want to preserve any exception thrown in the try above, so we always do this close here.
				reader.Close();
			}
		}

        private static System.IO.StreamReader loadReader(System.IO.Stream input, Boolean forceUtf8)
		{
            System.IO.StreamReader streamReader = null;
            if (forceUtf8)
            {
                streamReader = ExtendedCharacterEncoding.getUTF8InputStreamReader(input);
            }
            else
            {
                // Without the encoding property the platform default is used; an unknown encoding
                // name makes GetEncoding throw.
                String encodingProp = SystemGlue.getProperty("com.melsabex.introscope.default.encoding");
                if (encodingProp == null)
                {
                    streamReader = new System.IO.StreamReader(input, com.melsabex.dotnetglue.CoreCompat.EncodingDefault());
                }
                else
                {
                    streamReader = new System.IO.StreamReader(input, Encoding.GetEncoding(encodingProp));
                }
            }
            // Wraps the same base stream again with the chosen encoding. Nothing has been read
            // yet, so no buffered data is lost.
            return new System.IO.StreamReader(streamReader.BaseStream, streamReader.CurrentEncoding);
		}

        private static String getLine(System.IO.StreamReader reader, IDirectiveHandler handler)
		{
			// Each raw line goes to the handler as text before it is returned, so text is stored
			// even for lines that later fail to parse.
			String line = reader.ReadLine();
			if (line != null)
			{
				handler.IDirectiveHandler_handleTextLine(line);
			}
			return line;
		}
	}
}

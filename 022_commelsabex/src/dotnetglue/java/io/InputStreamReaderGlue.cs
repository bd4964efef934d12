namespace com.melsabex.dotnetglue.java.io
{
    public abstract class InputStreamReaderGlue
    {
        public static int read(System.IO.StreamReader reader)
        {
            return reader.Read();
        }

        public static int read(System.IO.StreamReader reader, char[] buffer, int index, int count)
        {
            // Blocks until at least one character is read or the end of the stream is reached.
            int charsRead = reader.Read(buffer, index, count);

            // The .NET StreamReader returns 0 at the end of the stream
            // Java: InputStreamReader.read(char[] cbuf, int offset, int length): Returns -1 if the end of the stream has been reached
            // So the result is mapped to -1 here

            if (count != 0 // count must not be 0
                && charsRead == 0)
            {
                return -1;
            }

            return charsRead;
        }
    }
}

using System.IO;

namespace com.melsabex.dotnetglue.org.apache.commons.io
{
    public class IOUtils
    {
        /** Private constructor to prevent instantiation. */

        private IOUtils()
        {
        }

        // Content equals
        //-----------------------------------------------------------------------

        /**
         * Compare the contents of two Streams to determine if they are equal or
         * not.
         * <p>
         * This method buffers the input internally using BufferedStream if
         * they are not already buffered
         * 
         * @param input1
         *            the first stream
         * @param input2
         *            the second stream
         * @return true if the content of the streams are equal, false otherwise
         */

        public static bool contentEquals(Stream input1, Stream input2)
        {
            // Streams are wrapped only when not already buffered; the wrappers are never disposed,
            // so the caller still owns and closes both streams.
            if (!(input1 is BufferedStream)) {
                input1 = new BufferedStream(input1);
            }
            if (!(input2 is BufferedStream)) {
                input2 = new BufferedStream(input2);
            }

            int ch;
            // Once input1 ends, equality holds only if input2 ends at the same point; a longer
            // input2 yields false.
            for (ch = input1.ReadByte(); -1 != ch; ch = input1.ReadByte()) {
                int ch2 = input2.ReadByte();
                if (ch != ch2) {
                    return false;
                }
            }

            return input2.ReadByte() == -1;
        }
    }
}

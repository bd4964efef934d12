using MD5 = com.melsabex.dotnetglue.rave.MD5Glue;
using ASCIIEncoding = System.Text.ASCIIEncoding;

namespace com.melsabex.rave.utils
{
    /// <summary>
    /// This class provides an implementation of MD5 hashing for the purpose of computing hashes of 
    /// file contents when files are being checksummed.
    /// A single shared instance is used; hashing of byte arrays is synchronized on that instance.
    /// </summary>
    public class FastMD5Encoder
    {
        private MD5 md5;

        /// <summary>
        /// Lazily creates the single shared instance. The lock on the type keeps two threads from
        /// each creating one.
        /// </summary>
        public static FastMD5Encoder getInstance()
        {
            lock (typeof(FastMD5Encoder))
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new FastMD5Encoder();
                }
                return sharedInstance;
            }
        }

        private FastMD5Encoder()
        {
            // in the cost of initiating an object once, we save time later
            md5 = new MD5();
        }

        /// <summary>
        /// Runs once before the type is first used, so the native library setup always precedes
        /// construction of the MD5 object.
        /// </summary>
        static FastMD5Encoder()
        {
            MD5.initNativeLibrary(false);
        }

        /// <summary>
        /// Generates an MD5 checksum for the byte array passed to
        /// the method during invocation.
        /// </summary>
        /// <param name="data">the sbyte array for which an MD5 checksum will be created</param>
        /// <returns>the MD5 checksum</returns>
        public virtual sbyte[] encode(sbyte[] data)
        {
            // The one MD5 object is shared by all callers, so byte-array hashing is serialized on
            // this instance.
            lock (this)
            {
                string md5hash = MD5.getMd5Hash(SupportClass.ToByteArray(data));

                sbyte[] hashForUsage;
                ASCIIEncoding encoder = new ASCIIEncoding();
                // The hash arrives as a string, and the ASCII bytes of that text are returned
                // rather than raw digest bytes.
                byte[] asciiBytes = encoder.GetBytes(md5hash);
                hashForUsage = SupportClass.ToSByteArray(asciiBytes);

                return hashForUsage;
            }
        }

        public virtual string encode(string data)
        {
            // Hashes the string's bytes, then hashes the resulting hash text again, so the result
            // is a hash of a hash.
            return MD5.getMd5Hash(SupportClass.ToByteArray(this.encode(SupportClass.ToSByteArray(SupportClass.ToByteArray(data)))));
        }

        /// <summary>
        /// This overload does not take the instance lock.
        /// </summary>
        public virtual sbyte[] encode(com.melsabex.dotnetglue.java.io.FileGlue f)
        {
            return SupportClass.ToSByteArray(MD5.getHash(f));
        }

        private static FastMD5Encoder sharedInstance;

    }
}

using System;
using com.melsabex.dotnetglue.java.io;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace com.melsabex.dotnetglue.rave
{
    public class MD5Glue
    {
        /// <summary>
        /// Hashes the UTF-8 bytes of the string and returns 32 lowercase hex characters, two per
        /// byte of the 16-byte digest.
        /// </summary>
        public static String getMd5Hash(String input)
        {
            // Use input string to calculate MD5 hash
            MD5CryptoServiceProvider md5 = GetHasher();
            byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create new StringBuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++) {
                // "x2" pads each byte to two digits, so 0x0A becomes "0a" rather than "a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        public static String getMd5Hash(byte[] input)
        {
            // Use input bytes to calculate MD5 hash
            MD5CryptoServiceProvider md5 = GetHasher();
            byte[] data = md5.ComputeHash(input);

            // Create new StringBuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++) {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        // Verify a hash against a string.
        public static bool verifyMd5Hash(string input, string hash)
        {
            // Hash the input.
            string hashOfInput = getMd5Hash(input);

            // The comparison ignores case, so an uppercase hex hash from elsewhere still verifies.
            return StringComparer.OrdinalIgnoreCase.Compare(hashOfInput, hash) == 0;
        }

        /// <summary>
        /// Returns the raw 16-byte digest, not hex. The buffer is sized from the file length taken
        /// before opening, and the count returned by the single Read is not checked.
        /// </summary>
        public static byte[] getHash(FileGlue f)
        {
            FileInfo fi = new FileInfo(f.getAbsolutePath());
            FileStream fs = fi.OpenRead();

            // Create an array of bytes to read file
            byte[] data = new byte[f.length()];

            // Read all file data
            fs.Read(data, 0, data.Length);

            // Close file
            fs.Close();

            // Hash file data
            MD5CryptoServiceProvider md5 = GetHasher();

            return md5.ComputeHash(data);
        }

        private static MD5CryptoServiceProvider GetHasher()
        {
            return new MD5CryptoServiceProvider();
        }

        public static void initNativeLibrary(bool flag)
        {
        }

        /// <summary>
        /// These members have empty bodies and Final returns null.
        /// </summary>
        public sbyte[] Final()
        {
            return null;
        }

        public void Update(sbyte[] data)
        {
        }

        public void Init()
        {
        }

        /// <summary>
        /// Prints the hash of a sample string and checks it round-trips through verifyMd5Hash.
        /// </summary>
        public static void Main()
        {
            // Create a simple test string.
            string rawData = "Hello World!";

            // Compute the hash of the string.
            string hashString = getMd5Hash(rawData);

            // Display the hash.
            Console.WriteLine("The MD5 hash of " + rawData + " is: " + hashString + ".");


            Console.WriteLine("Verifying the hash...");

            // Verify the hash against the string.
            if (verifyMd5Hash(rawData, hashString)) {
                Console.WriteLine("The hashes are the same.");
            } else {
                Console.WriteLine("The hashes are not same.");
            }
        }
    }
}

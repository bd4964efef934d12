/*
 * Converts between byte[] and sbyte[] one element at a time, keeping each value's bit pattern. It
 * either allocates a new array or fills a caller-supplied array of matching size, and every member
 * is static.
 */
namespace com.melsabex.dotnetglue.java.io
{
    using System;

    public abstract class ByteSignUtils
    {
        // converts a byte array to an sbyte array
        public static sbyte[] convertByteToSByte(byte[] input)
        {
			if(input == null)
			{
			    return null;
			}

			sbyte[] result = new sbyte[input.Length];
			for(int i=0; i<input.Length; i++)
			{
			   // In the default unchecked context the cast keeps the bits, so 200 becomes -56
			   // while 0 to 127 stay the same.
			   result[i] = (sbyte) input[i];
			}

			return result;
		}

        // copies a byte array to an sbyte array
        public static void copyByteToSByte(byte[] input, sbyte[] output)
        {
            // Two null arrays do nothing; exactly one null throws NullReferenceException, and
            // unequal lengths throw IndexOutOfRangeException before anything is written.
            if(input == null && output == null) { return; }
            if(input == null || output == null) { throw new NullReferenceException(); }

            if(input.Length != output.Length) { throw new IndexOutOfRangeException(); }

            for(int i=0; i<input.Length; i++)
            {
               output[i] = (sbyte) input[i];
            }            
        }

        // converts an sbyte array to a byte array
        public static byte[] convertSByteToByte(sbyte[] input)
        {
			if(input == null)
			{
			    return null;
			}

			byte[] result = new byte[input.Length];
			for(int i=0; i<input.Length; i++)
			{
			   // This is the reverse of the cast above: -56 becomes 200 and -1 becomes 255.
			   result[i] = (byte) input[i];
			}

			return result;
		}		

        // copies an sbyte array to a byte array
        public static void copySByteToByte(sbyte[] input, byte[] output)
        {
            if(input == null && output == null) { return; }
            if(input == null || output == null) { throw new NullReferenceException(); }

            if(input.Length != output.Length) { throw new IndexOutOfRangeException(); }

            for(int i=0; i<input.Length; i++)
            {
               output[i] = (byte) input[i];
            }            
        }

        // copies an sbyte array to a byte array
        public static void copySByteToByte(sbyte[] input, int inputOffset, byte[] output, int outputOffset, int len)
        {
            if(input == null && output == null) { return; }
            if(input == null || output == null) { throw new NullReferenceException(); }
            
            // Both checks require len elements after each offset: with an input of length 10 and
            // inputOffset 4, len 6 passes and len 7 throws. Only len elements of output, starting
            // at outputOffset, are written.
            if(input.Length-inputOffset < len) { throw new IndexOutOfRangeException(); }
            if(output.Length-outputOffset < len) { throw new IndexOutOfRangeException(); }
                        
            for(int i=0; i<len; i++)
            {
               output[i+outputOffset] = (byte) input[i+inputOffset];
            }
        }        
    }
}

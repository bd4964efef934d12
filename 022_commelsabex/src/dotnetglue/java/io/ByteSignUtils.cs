/*
 * Converts between unsigned byte arrays and signed sbyte arrays, either into a new array or into a
 * caller-supplied one. Each cast keeps the bit pattern, so byte 200 becomes sbyte -56 and sbyte
 * -56 becomes byte 200 again. The copy methods do nothing when both arrays are null, throw when
 * only one is null, and check sizes before writing any element.
 */
namespace com.melsabex.dotnetglue.java.io
{
    public abstract class ByteSignUtils
    {
        public static sbyte[] convertByteToSByte(byte[] input)
        {
            if (input == null)
            {
                return null;
            }
            // The result has the same length as the input, so an empty input gives an empty array
            // rather than null.
            sbyte[] output = new sbyte[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                output[i] = (sbyte)input[i];
            }
            return output;
        }

        public static void copyByteToSByte(byte[] input, sbyte[] output)
        {
            // Both arrays null is a no-op, not an error.
            if (input == null && output == null)
            {
                return;
            }
            if (input == null || output == null)
            {
                throw new System.NullReferenceException();
            }
            if (input.Length != output.Length)
            {
                // The lengths must match exactly, so nothing is copied when the output is shorter
                // or longer.
                throw new System.IndexOutOfRangeException();
            }
            for (int i = 0; i < input.Length; i++)
            {
                output[i] = (sbyte)input[i];
            }
        }

        public static byte[] convertSByteToByte(sbyte[] input)
        {
            if (input == null)
            {
                return null;
            }
            byte[] output = new byte[input.Length];
            for (int i = 0; i < input.Length; i++)
            {
                output[i] = (byte)input[i];
            }
            return output;
        }

        public static void copySByteToByte(sbyte[] input, byte[] output)
        {
            if (input == null && output == null)
            {
                return;
            }
            if (input == null || output == null)
            {
                throw new System.NullReferenceException();
            }
            if (input.Length != output.Length)
            {
                throw new System.IndexOutOfRangeException();
            }
            for (int i = 0; i < input.Length; i++)
            {
                // Java 'byte' is signed, C# 'sbyte' is signed, C# 'byte' is unsigned
                output[i] = (byte)input[i];
            }
        }

        public static void copySByteToByte(sbyte[] input, int inputOffset, byte[] output, int outputOffset, int len)
        {
            if (input == null && output == null)
            {
                return;
            }
            if (input == null || output == null)
            {
                throw new System.NullReferenceException();
            }
            // This checks the room left after each offset: with input length 10 and inputOffset 4,
            // len 6 passes and len 7 throws.
            if ((input.Length - inputOffset) < len)
            {
                throw new System.IndexOutOfRangeException();
            }
            if ((output.Length - outputOffset) < len)
            {
                throw new System.IndexOutOfRangeException();
            }
            // Only len elements are written, and output elements outside that range stay
            // unchanged.
            for (int i = 0; i < len; i++)
            {
                // Java 'byte' is signed, C# 'sbyte' is signed, C# 'byte' is unsigned
                output[i + outputOffset] = (byte)input[i + inputOffset];
            }
        }
    }
}

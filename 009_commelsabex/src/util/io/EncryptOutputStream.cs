/*
 * Wraps an output stream so that every written byte is passed through a stateful byte transformer
 * and then written to the wrapped stream one byte at a time.
 */
using com.melsabex.dotnetglue.java.io;
using System.IO;

namespace com.melsabex.util.io
{

    using com.melsabex.util.obfuscation;

    public sealed class EncryptOutputStream : FilterOutputStreamGlue
    {
        private IStatefulByteTransformer fEncryptor;
        private sbyte[] fTempOutBuffer;

        public EncryptOutputStream(Stream output, IStatefulByteTransformer encryptor) : base (output)
        {
            fEncryptor = encryptor;
            fTempOutBuffer = new sbyte[32768];
        }

        public override void write(int b)
        {
            // Only the low 8 bits of the int argument are kept by the sbyte cast.
            fOutputStream.WriteByte((byte)fEncryptor.transform((sbyte)b));
        }

        public override void write(sbyte[] b)
        {
            write(b, 0, b.Length);
        }

        public override void write(sbyte[] b, int off, int len)
        {
            // Bytes are transformed in order from off onward, one call each, so the transformer
            // sees them in stream order.
            for (int i = 0; i < len; i++)
            {
                fOutputStream.WriteByte((byte)fEncryptor.transform(b[off++]));
            }
        }
    }

}

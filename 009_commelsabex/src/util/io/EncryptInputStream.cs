/*
 * Wraps an input stream so that each byte read is passed through a stateful byte transformer
 * before it reaches the caller. Because the transformer keeps state, single-byte reads, block
 * reads and skips each advance it once per byte consumed from the underlying stream.
 */
using com.melsabex.dotnetglue.java.io;
using System.IO;

namespace com.melsabex.util.io
{

    using com.melsabex.util.obfuscation;

    public sealed class EncryptInputStream : FilterInputStreamGlue
    {
        private IStatefulByteTransformer fDecryptor;

        public EncryptInputStream(Stream input, IStatefulByteTransformer decryptor) : base (input)
        {
            fDecryptor = decryptor;
        }

        public override int read()
        {
            int data = base.read();
            if (data == -1)
            {
                return data;
            }
            // Masking with 0xFF maps the signed transformed byte into 0..255, so a result of -1
            // cannot be mistaken for end of stream.
            return fDecryptor.transform((sbyte)data) & 0xFF;
        }

        public override int read(sbyte[] b)
        {
            return read(b, 0, b.Length);
        }

        public override int read(sbyte[] b, int off, int len)
        {
            int bytesRead = base.read(b, off, len);
            // A zero or -1 count leaves the buffer untouched, and only the bytes actually read are
            // transformed.
            if (bytesRead > 0)
            {
                fDecryptor.transformInPlace(b, off, bytesRead);
            }
            return bytesRead;
        }

        public override long skip(long n)
        {
            long bytesSkipped = base.skip(n);
            // The transformer is called once per skipped byte and its output is discarded, so it
            // advances by the same count as the stream position.
            for (int i = 0; i < bytesSkipped; i++)
            {
                fDecryptor.transform(0);
            }
            return bytesSkipped;
        }
    }

}

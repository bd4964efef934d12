/*
 * Declares an abstract stream type that adds byte-count, reset, position-based integer rewrite and
 * copy-to-output operations for subclasses to implement.
 */
namespace com.melsabex.util.io
{
    using System.IO;

    using com.melsabex.dotnetglue.java.io;

    public abstract class AbstractByteArrayOutputStream : Stream
    {
        public abstract void rewriteInt(int position, int value_Renamed);
        public abstract int size();
        public abstract void reset();

        public abstract int writeTo(DataOutputGlue out_Renamed);
    }
}

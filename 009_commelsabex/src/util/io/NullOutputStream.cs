/*
 * Hands out the framework's empty stream, which discards whatever is written to it.
 */
namespace com.melsabex.util.io
{
    using System.IO;

    public sealed class NullOutputStream
    {
        public static Stream newNullOutputStream()
        {
            return Stream.Null;
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}

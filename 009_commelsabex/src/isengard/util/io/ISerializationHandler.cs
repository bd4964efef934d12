/*
 * Declares paired serialize and deserialize operations on object streams, each using a keyed class
 * loader.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.io;

namespace com.melsabex.isengard.util.io
{
    public interface ISerializationHandler 
    {
        void serialize(ObjectOutputGlue output, object object_Renamed, IKeyedClassLoader keyedClassLoader);

        object deserialize(ObjectInputGlue input, IKeyedClassLoader keyedClassLoader);
    }
}

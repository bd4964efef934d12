/*
 * Declares a writeExternal method that writes the object to an ObjectOutputGlue stream.
 */
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.isengard.data
{
    public interface IIsengardStaticExternalizable
    {
        void writeExternal(ObjectOutputGlue out_Renamed);
    }
}

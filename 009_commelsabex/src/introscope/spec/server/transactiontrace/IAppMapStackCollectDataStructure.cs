using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.appmap;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    public interface IAppMapStackCollectDataStructure 
    {
        /// <summary>
        /// In cross-JVM environments, this is a per-agent data.
        /// Access to this MapGlue must be synchronized.
        /// </summary>
        MapGlue getParameters();

        /// <summary>
        /// Returns object rather than this interface, so callers must cast the copy.
        /// </summary>
        object cloneObject();

        /// <summary>
        /// Handles keys
        /// </summary>
        object getUniqueKeyObject();

        IAppMapOwner getOwner();
    }
}

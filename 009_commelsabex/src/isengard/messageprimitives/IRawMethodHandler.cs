using System.Reflection;

namespace com.melsabex.isengard.messageprimitives
{
    /// <summary>
    /// Flagging interface for objects whose methods can be invoked without serialization.
    /// </summary>
    public interface IRawMethodHandler
    {
        /// <summary>
        /// Gets the target method, the caller's interface version and the raw argument array.
        /// </summary>
        object rawMethodHandler(MethodInfo method, int interfaceVersion, object[] params_Renamed);
    }
}

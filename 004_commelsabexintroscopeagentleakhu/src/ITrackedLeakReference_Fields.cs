using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// Used for methods that return shallow-copied collections of <see cref="ITrackedLeakReference"/>.
    /// </summary>
    public struct ITrackedLeakReference_Fields {
        /// <summary>
        /// A single shared empty array avoids allocating one for each empty result.
        /// </summary>
        public static readonly ITrackedLeakReference[] kZeroLengthArray = new ITrackedLeakReference[0];
    }
}

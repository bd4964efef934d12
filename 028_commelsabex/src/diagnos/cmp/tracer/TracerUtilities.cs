/*
 * Folds a probe's class name, method name, method descriptor and tracer encoding into one hash,
 * starting from 17 and accumulating each string's hash in that fixed order.
 */
namespace com.melsabex.diagnos.cmp.tracer {
    using System;
    using com.melsabex.util;

    /// <summary>
    /// This class holds static utility methods that can be used by tracers.
    /// </summary>
    public class TracerUtilities {
        public static int calculateProbeHashCode(String probeClassName, String probeMethodName, String probeMethodDescriptor, String tracerEncoding) {
            int hashCode = 17;

            // All four strings must be non-null, since GetHashCode is called on each directly;
            // reordering these steps changes the result.
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, probeClassName.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, probeMethodName.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, probeMethodDescriptor.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, tracerEncoding.GetHashCode());

            return hashCode;

        }
    }
}

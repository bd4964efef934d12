/*
 * Metric propagation flag values: stall is 1, error is 2, and 3 is their bitwise OR, meaning both.
 */
using com.melsabex.introscope.agent.blame;

namespace com.melsabex.introscope.agent.blame
{
    public struct IBoundaryBlameStack_Fields
    {
        public static readonly int kMetricPropagateNone = 0;
        public static readonly int kMetricPropagateStall = 1;
        public static readonly int kMetricPropagateError = 2;
        public static readonly int kMetricPropagateStallAndError = 3;
    }
}

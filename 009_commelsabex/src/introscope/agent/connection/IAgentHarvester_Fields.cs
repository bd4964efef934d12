using com.melsabex.util.container;
using sc=System.ComponentModel;

namespace com.melsabex.introscope.agent.connection
{
    /**
     * Timeslice types used by the harvest component of the agent.
     **/
    public struct IAgentHarvester_Fields
    {
        /// <summary>
        /// Timeslice types advance 0, 1, 2 in HarvestThread and drop back to 0 when the queue waits
        /// for an initial slice.
        /// </summary>
        public static readonly int kInitialTimeslice = 0;
        public static readonly int kFirstTimeslice = 1;
        public static readonly int kRegularTimeslice = 2;
    }
}

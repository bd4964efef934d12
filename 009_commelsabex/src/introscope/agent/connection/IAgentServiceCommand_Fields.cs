/*
 * Result codes that agent service commands return: success, connection not available, or undefined
 * error.
 */
using sc=System.ComponentModel;

namespace com.melsabex.introscope.agent.connection
{
	public struct IAgentServiceCommand_Fields
    {
        // Return Types
        public static readonly int kSuccess = 0;
        public static readonly int kConnectionNotAvailable = 1;
        public static readonly int kUndefinedError = 2;
    }

}

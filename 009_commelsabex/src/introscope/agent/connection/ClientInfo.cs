/*
 * Holds a client's host name, IP address, process name and cloned-agent flag as fixed values.
 * Equality and hash code cover all four fields, so two equal instances act as the same key in a
 * map.
 */
using System;
using com.melsabex.wilyassert;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.connection
{
    sealed class ClientInfo
    {
		private System.String fHostName;
		private System.String fIPAddress;
		private System.String fProcessName;
        private bool fClonedAgent;

        public ClientInfo(System.String hostName, System.String ipAddress, System.String processName, bool clonedAgent)
		{
			// The strings must be non-null because Equals calls Equals on each of them directly.
			Assertion.melsabexAssert(hostName != null, "Host Name is null.");
			Assertion.melsabexAssert(ipAddress != null, "IP Address is null.");
			Assertion.melsabexAssert(processName != null, "Process Name is null.");
			fHostName = hostName;
			fIPAddress = ipAddress;
			fProcessName = processName;
			fClonedAgent = clonedAgent;
		}
		
		public bool isClonedAgent()
		{
			return fClonedAgent;
		}
		
		public System.String getHostName()
		{
			return fHostName;
		}
		
		public System.String getIPAddress()
		{
			return fIPAddress;
		}
		
		public System.String getProcessName()
		{
			return fProcessName;
		}

		public override bool Equals(System.Object obj)
		{
			if (obj == this)
			{
				return true;
			}
			
			// The is test also rejects null, so Equals(null) returns false.
			if (!(obj is ClientInfo))
			{
				return false;
			}
			
			ClientInfo info = (ClientInfo) obj;
			return fHostName.Equals(info.fHostName) && fIPAddress.Equals(info.fIPAddress) && fProcessName.Equals(info.fProcessName) && fClonedAgent == info.fClonedAgent;
		}
		
		public override int GetHashCode()
		{
			// Starts at 17 and folds in the same four fields that Equals compares, so instances
			// that are equal by Equals get the same hash.
			int hashCode = 17;
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fHostName);
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fIPAddress);
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fProcessName);
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fClonedAgent);
			return hashCode;
		}
    }
}

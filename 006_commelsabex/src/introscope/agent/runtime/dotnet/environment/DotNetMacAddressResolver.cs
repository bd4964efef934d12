/*
 * Reads a network interface's physical address through the .NET NetworkInformation API and wraps
 * its bytes, returning null when the interface or its address is null.
 */
using System.Net.NetworkInformation;

using com.melsabex.introscope.agent.environment;

namespace com.melsabex.introscope.agent.runtime.dotnet.environment
{
	public class DotNetMacAddressResolver : IMacAddressResolver
	{
		public UnsignedByteArray getMacAddress(NetworkInterface ni)
		{
			if (ni == null)
			{
				return null;
			}
			PhysicalAddress ma = ni.GetPhysicalAddress();
			if (ma == null)
			{
				return null;
			}
			return new UnsignedByteArray(ma.GetAddressBytes());
		}
	}
}

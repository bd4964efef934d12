/*
 * Contract for obtaining a network interface's hardware address as unsigned bytes.
 */
using System.Net.NetworkInformation;

namespace com.melsabex.introscope.agent.environment
{
	public interface IMacAddressResolver
	{
		UnsignedByteArray getMacAddress(NetworkInterface ni);
	}
}

using System.Net.NetworkInformation;

namespace com.melsabex.introscope.agent.environment
{
    /// <summary>
    /// Reads MAC addresses from network interfaces; can be replaced by a custom converter.
    /// </summary>
    public interface IMacAddressResolver
	{
		/// <summary>
		/// Convert between {@link NetworkInterface} and {@link UnsignedByteArray}. There is no
		/// default converter before 1.6 platform. User can set a customized converter for
		/// better compatibility.
		/// </summary>
		/// <param name="ni">The network interface</param>
		/// <returns>an unsigned byte array</returns>
		UnsignedByteArray getMacAddress(NetworkInterface ni);
	}
}

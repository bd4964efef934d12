using System;

namespace com.melsabex.introscope.agent.environment
{
/// <summary>
/// A SubNetworkDescriptor describes the range of IPv4 or IPv6 addresses that match a particular
/// network address prefix (the netMask).
/// </summary>
public class SubNetworkDescriptor
{
	/// <returns> True if this is a descriptor for IP version 4 networks
	/// </returns>
	virtual public bool isIPv4()
	{
		return isIPv4Address;
	}
	/// <returns> The lowest IP addressable in this range
	/// </returns>
	virtual public UnsignedByteArray getFirstAddress()
	{
		return firstAddress;
	}
	/// <returns> A 'netMask' is the network prefix (the same as the network mask)
	/// </returns>
	virtual public UnsignedByteArray getNetMask()
	{
		return netMask;
	}
	/// <returns> true if this ip address falls within the prefix described in this SubNetworkDescriptor
	/// </returns>
	virtual public bool isInSubNet(UnsignedByteArray ipAddress)
	{
		return firstAddress.Equals(ipAddress.and(netMask));
	}
	
	private bool isIPv4Address;
	private UnsignedByteArray firstAddress;
	private UnsignedByteArray netMask;

    /* Create a descriptor of the network described in the first paramemter.
    *
    * The 'firstAddress' may represent an IPv4 or IPv6 network, based
    * on whether it contains a ':' (an IPv6 address) or not (an IPv4 address).
    *
    * The second 'range' parameter specifies the number of bits in the
    * network prefix ('netMask' in other terms). The host part of the
    * address will consume the remainder. So a 'range' of 48 informs the
    * this object that the first 48 bits are part of the net mask, the
    * rest are part of the host address.
   */

	public SubNetworkDescriptor(string firstAddress, int range)
	{
		// Any colon marks the text as IPv6, so an IPv4 string is recognised only by having no
		// colon at all.
		isIPv4Address = firstAddress.IndexOf(':') < 0;
		if (isIPv4Address)
		{
			// IPv4 is parsed as 4 dot-separated bytes, while IPv6 below is 16 bytes taken from
			// colon-separated groups.
			this.firstAddress = new UnsignedByteArray(firstAddress, 4, 1, 3, ".", true);
			// The mask length must match the address length (4 or 16 bytes), or the masked
			// comparison in isInSubNet cannot line up.
			this.netMask = new UnsignedByteArray(4, range);
		}
		else
		{
			this.firstAddress = new UnsignedByteArray(firstAddress, 16, 2, 4, ":", false);
			this.netMask = new UnsignedByteArray(16, range);
		}
	}
}

}

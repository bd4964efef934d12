/*
 * Turns a network interface's physical address into an UnsignedByteArray of its raw bytes. It
 * returns null when either the interface or its physical address is null, rather than throwing.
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
      else
      {
        PhysicalAddress pa = ni.GetPhysicalAddress();
        if (pa == null)
        {
          return null;
        }
        else
        {
          return new UnsignedByteArray(pa.GetAddressBytes());
        }
      }
    }

  }

}

/*
 * Forwards host address lookup straight to System.Net.Dns.GetHostAddresses.
 */
using System;

namespace com.melsabex.compat
{
	public static class Dns 
	{
		public static System.Net.IPAddress[] GetHostAddresses(String hostname)
		{
			return System.Net.Dns.GetHostAddresses(hostname);
		}
	}
}

/*
 * Resolves a host name to its addresses by blocking on the asynchronous lookup, using localhost
 * for a null or empty name.
 */
using System;
using System.Net;

namespace com.melsabex.compat {
public static class Dns {
    public static IPAddress[] GetHostAddresses(String hostname) {
    	if (hostname == null || hostname.Length == 0) {
    		hostname = "localhost";
    	} 
        return System.Net.Dns.GetHostAddressesAsync(hostname).Result;
    }
}
}

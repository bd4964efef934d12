/*
 * Names shared by client and service: the header element, its namespace, and the key used as
 * attribute and HTTP header name.
 */
using System;

namespace com.melsabex.powerpack.webservices.extension
{
    public static class WSCorIDSOAPHeaderNames
    {
        public const String WSCorIDSOAPHeaderName = "WSCorIDSOAPHeader";
        public const String KeyName = "CorID";
        public const String WSCorIDSOAPHeaderNamespace = "http://www.vendor.example/apm";
    }
}

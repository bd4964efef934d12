/*
 * Holds the agent extension's version label and build label as two public static strings that can
 * be reassigned.
 */
using System;

namespace com.melsabex.powerpack.SharePoint.agent.extensions
{
    public sealed class SPAgentVersion
    {
        public static String Version = "SharePoint Agent Extension Version: 21.11.0.20";
        public static String Build = " (Build: 990020)";
    }
}

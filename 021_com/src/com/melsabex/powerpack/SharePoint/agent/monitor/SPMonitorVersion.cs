/*
 * Holds the version and build strings that PrerequisiteCheck joins and logs at startup.
 */
using System;

namespace com.melsabex.powerpack.SharePoint.agent.monitor
{

    public sealed class SPMonitorVersion
    {
        public SPMonitorVersion()
        {

        }

        public static String  Version = "SPMonitor Version : "+"20.6.0.44";
        public static String  Build = " Build: " + "990044";
    }

}

/*
 * Writes diagnostic messages to an emergency log named by a system property, dropping messages
 * when that log could not be created.
 */
using System;
using System.Runtime.CompilerServices;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
    internal class PERWAPILog
    {
        static readonly EmergencyLog fLog;
        /// <summary>
        /// Any exception while creating the log is swallowed, leaving fLog null so log does
        /// nothing.
        /// </summary>
        static PERWAPILog()
        {
            try
            {
                fLog = EmergencyLog.createLogFromProperty(
                    "com.melsabex.introscope.autoprobe.perwapi.log", "[PERWAPI]");
            }
            catch (System.Exception)
            {
            }
        }

        public static void log(String logMessage)
        {
            if (fLog != null)
            {
                fLog.log(logMessage);
            }
        }

        
    }
}

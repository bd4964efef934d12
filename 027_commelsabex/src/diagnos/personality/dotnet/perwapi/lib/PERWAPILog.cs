using System;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib 
{
    using com.melsabex.dotnetglue.java.io;

    /// <summary> Simple static method wrapper around EmergencyLog which is initialized with the "com.melsabex.introscope.autoprobe.perwapi.log" property </summary>
    class PERWAPILog 
    {
        static readonly EmergencyLog fLog;
        /// <summary>
        /// If the log cannot be created from the property, the error is dropped and fLog stays
        /// null, so log writes nothing.
        /// </summary>
        static PERWAPILog() 
        {
            try 
            {
                fLog = EmergencyLog.createLogFromProperty ("com.melsabex.introscope.autoprobe.perwapi.log", "[PERWAPI]"); 
            } 
            catch (System.Exception) 
            {
                // do naught in this spot
            }
        }

        public static void log(string logMessage)
        {
            if (fLog != null)
            {
                fLog.log(logMessage);
            }
        }
    }

}

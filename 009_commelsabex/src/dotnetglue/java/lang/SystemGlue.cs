/*
 * Static front for system properties, identity hashes and clocks. Every property call goes to one
 * SystemPropertiesGlue created at type initialization. The clock methods turn DateTime.UtcNow
 * ticks into milliseconds or nanoseconds counted from the Unix epoch.
 */
namespace com.melsabex.dotnetglue.java.lang
{
    using System;
    using com.melsabex.dotnetglue.java.util;

    public class SystemGlue
    {
        /// <summary>
        /// Field initializers run before the static constructor body, so this instance exists when
        /// the switch lookup below uses it.
        /// </summary>
        private static readonly SystemPropertiesGlue sSystemPropertiesGlue = new SystemPropertiesGlue();
        
        private static bool hashcodeMethodSwitch = false;
        static SystemGlue()
        {
            String hashCheck = sSystemPropertiesGlue.getProperty("hashcode.method.switch");
            if (hashCheck != null)
            {
                // The value is lower-cased before comparing, so "TRUE" or "True" also switches
                // identityHashCode to the overridable GetHashCode.
                hashcodeMethodSwitch = hashCheck.ToLower().Equals("true");
            }
        }
        
        private SystemGlue()
        {
        }

        public static int identityHashCode(object x)
        {
            if (x == null)
                return 0;
            if (hashcodeMethodSwitch)
                return x.GetHashCode();
            
            // RuntimeHelpers.GetHashCode ignores any GetHashCode override, giving a hash tied to
            // the object itself rather than to its value.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(x);
        }

        public static PropertiesGlue getProperties()
        {
            return sSystemPropertiesGlue.getProperties();
        }

        public static void setProperties(PropertiesGlue p)
        {
            sSystemPropertiesGlue.setProperties(p);
        }

        public static string getProperty(string key)
        {
            return sSystemPropertiesGlue.getProperty(key);
        }

        public static string getProperty(string key, string defaultvalue)
        {
            return sSystemPropertiesGlue.getProperty(key, defaultvalue);
        }

        public static string setProperty(string key, string newvalue)
        {
            return sSystemPropertiesGlue.setProperty(key, newvalue);
        }

        public static System.TimeSpan convertElapsedMillisToTimeSpan(long elapsedMillis)
        {
            return new System.TimeSpan(convertElapsedMillisToTicks(elapsedMillis));
        }

        public static long convertElapsedMillisToTicks(long elapsedMillis)
        {
            // One millisecond is 10,000 ticks, so 250 ms gives 2,500,000 ticks.
            return elapsedMillis * TimeSpan.TicksPerMillisecond;
        }

        public static long convertTicksToUnixTimebaseMillis(long ticks)
        {
            // convert .NET epoch to UNIX epoch, convert ticks to millis (.NET: 10,000 ticks per ms, UNIX: in ms)
            return (ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond;
        }

        public static long convertTicksToUnixTimebaseNanos(long ticks)
        {
            // Uses the same epoch offset as the millisecond conversion, then multiplies by 100
            // because each tick is 100 ns; 10 ticks past the epoch give 1,000.
            return (ticks - 621355968000000000) * 100;
        }

        public static long convertToUnixTimebaseNanos(DateTime time)
        {
            return convertTicksToUnixTimebaseNanos(time.Ticks);
        }
        
        public static long convertToUnixTimebaseMillis(DateTime time)
        {
            return convertTicksToUnixTimebaseMillis(time.Ticks);
        }

        public static long currentTimeMillis()
        {
            return convertToUnixTimebaseMillis(DateTime.UtcNow);
        }

        public static long nanoTime()
        {
            // Derived from the wall clock, so its resolution is that of DateTime.UtcNow.
            return convertToUnixTimebaseNanos(DateTime.UtcNow);
        }
    }
}

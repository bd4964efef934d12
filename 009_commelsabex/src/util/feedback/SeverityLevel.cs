using System;
namespace com.melsabex.util.feedback
{
    /// <summary>
    /// Class SeverityLevel: Defines the logging server levels.
    /// </summary>
    public sealed class SeverityLevel
    {
        /// <summary>
        /// OFF and FATAL share number 0, so compareTo treats them as equal and neither isLessThan
        /// the other.
        /// </summary>
        public static readonly SeverityLevel OFF = new SeverityLevel("OFF", 0);
        public static readonly SeverityLevel FATAL = new SeverityLevel("FATAL", 0);
        /// <summary>
        /// A higher number means a more detailed level, from ERROR at 1 up to ALL at 7.
        /// </summary>
        public static readonly SeverityLevel ERROR = new SeverityLevel("ERROR", 1);
        public static readonly SeverityLevel WARN = new SeverityLevel("WARN", 2);
        public static readonly SeverityLevel INFO = new SeverityLevel("INFO", 3);
        public static readonly SeverityLevel VERBOSE = new SeverityLevel("VERBOSE", 4);
        public static readonly SeverityLevel DEBUG = new SeverityLevel("DEBUG", 5);
        public static readonly SeverityLevel TRACE = new SeverityLevel("TRACE", 6);
        public static readonly SeverityLevel ALL = new SeverityLevel("ALL", 7);

        private string fLevelString;
        private int fLevelNumber;

        private SeverityLevel(string levelString, int number)
        {
            fLevelString = levelString;
            fLevelNumber = number;
        }

        /// <summary>
        /// returns string representation of the severity level.
        /// </summary>
        public override string ToString()
        {
            return fLevelString;
        }

        /// <summary>
        /// Compares this SeverityLevel instance to another SeverityLevel instance.
        /// </summary>
        /// <param name="level">the other SeverityLevel instance to compare to;</param>
        /// <returns>0 if both levels are equal; a negative number if this SeverityLevel instance is less than the other SeverityLevel; a positive number if this SeverityLevel instance is greater than the other
        /// SeverityLevel.
        /// </returns>
        public int compareTo(SeverityLevel level)
        {
            // Plain subtraction is enough because all numbers lie between 0 and 7; a null level
            // throws.
            return fLevelNumber - level.fLevelNumber;
        }

        /// <summary>
        /// Returns true if this instance of SeverityLevel is less than the instance supplied as a parameter.
        /// </summary>
        /// <param name="level">the other instance to test if it is higher than this instance.</param>
        /// <returns>true if this instance is less than the other instance given as a parameter.</returns>
        public bool isLessThan(SeverityLevel level)
        {
            return fLevelNumber < level.fLevelNumber;
        }

        /// <summary>
        /// Return the severity level instance, from a string representation.
        /// </summary>
        /// <param name="name"> - the severity level</param>
        /// <returns>a constant representing the level according to the given level</returns>
        public static SeverityLevel getLevelByName(string name)
        {
            // A null name, and any name not listed below, falls back to TRACE rather than failing.
            if (name == null)
            {
                return TRACE;
            }

            // Matching is exact and case-sensitive, so "info" or " INFO" is not recognised and
            // becomes TRACE.
            if (name.Equals("OFF"))
            {
                return OFF;
            }

            if (name.Equals("FATAL"))
            {
                return FATAL;
            }

            if (name.Equals("ERROR"))
            {
                return ERROR;
            }

            if (name.Equals("WARN"))
            {
                return WARN;
            }

            if (name.Equals("INFO"))
            {
                return INFO;
            }

            if (name.Equals("VERBOSE"))
            {
                return VERBOSE;
            }

            if (name.Equals("DEBUG"))
            {
                return DEBUG;
            }

            if (name.Equals("TRACE"))
            {
                return TRACE;
            }

            if (name.Equals("ALL"))
            {
                return ALL;
            }
            return TRACE;

        } // getLevelByName
    }
}

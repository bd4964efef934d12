namespace com.melsabex.util.feedback
{
	/// <summary> Each SeverityLevel determines whether or not interesting data
	/// is recorded in a log channel.  That depends on how severe that data
	/// is.
	///<p>
	/// SeverityLevel is an abstraction.  Messages will be logged only if their
	/// severity level is at least as high as that of the log channel.
	///</summary>
	public sealed class SeverityLevel
	{
		/// <summary>Logging is turned off.</summary>
		public static readonly SeverityLevel OFF = new SeverityLevel("OFF", 0);
		
		/// <summary>Fatally bad errors.</summary>
		public static readonly SeverityLevel FATAL = new SeverityLevel("FATAL", 0);
		
        /// <summary>Errors for analytics or programming.</summary>
        public static readonly SeverityLevel ERROR = new SeverityLevel("ERROR", 1);
		
        /// <summary>Warnings about conditions that may or may not be errors.</summary>
        public static readonly SeverityLevel WARN = new SeverityLevel("WARN", 2);
		
        /// <summary>Informational messages about normal conditions that
		/// a support representative may need to
		/// examine in case of a problem.
        /// </summary>
        public static readonly SeverityLevel INFO = new SeverityLevel("INFO", 3);
		
        /// <summary>Verbose messages intended to help programmers learn
		/// how the software operates.
        /// </summary>
        public static readonly SeverityLevel VERBOSE = new SeverityLevel("VERBOSE", 4);
		
        /// <summary>Messages that support debugging tools.</summary>
        public static readonly SeverityLevel DEBUG = new SeverityLevel("DEBUG", 5);
		
        /// <summary>TRACE-level messages.</summary>
        public static readonly SeverityLevel TRACE = new SeverityLevel("TRACE", 6);
		
        /// <summary>All logging is turned on.</summary>
        public static readonly SeverityLevel ALL = new SeverityLevel("ALL", 7);
		
		/// <summary>The text string used to represent this level.</summary>
		private System.String fLevelString;
		
		/// <summary>An abstract identifier for this level. This is used to
		/// sort the levels in increasing severity.
		///
    	/// </summary>
		private int fLevelNumber;
		
		/// <summary> Make a new instance of SeverityLevel with a given
		/// name and the specified string-value.
		///
    	/// </summary>
		/// <param name="levelString">The (text) value of this level.
		/// </param>
		/// <param name="number">The abstract number of this level. Used to sort
		/// the severity levels.
		///
    	/// </param>
		private SeverityLevel(System.String levelString, int number)
		{
			// The number alone drives ordering. A higher number means more verbose, not more
			// severe, and OFF and FATAL share 0.
			fLevelString = levelString;
			fLevelNumber = number;
		}
		
		/// <summary> A textual identifier for this severity level which is
		/// appropriate for log files.
		///
    	/// </summary>
		/// <returns>The text for this SeverityLevel.
		///
    	/// </returns>
		public override System.String ToString()
		{
			return fLevelString;
		}
		
		/// <summary> Compares two SeverityLevels.
		///
    	/// </summary>
		/// <returns>0 if they are at the same level,
		/// &lt;0 if this is less severe, and
		/// &gt;0 if this instance is more severe.
		/// </returns>
		public int compareTo(SeverityLevel level)
		{
			// Values run from 0 to 7, so the subtraction cannot overflow. A negative result means
			// this level has the smaller number.
			return fLevelNumber - level.fLevelNumber;
		}
		
		/// <summary> Returns <var>true</var> if this severity level
		/// is less severe than <var><b>level</b></var>.
		///
    	/// </summary>
		/// <param name="level">Another SeverityLevel to compare this instance to.
		/// </param>
		public bool isLessThan(SeverityLevel level)
		{
			return fLevelNumber < level.fLevelNumber;
		}
		
		/// <summary> Return the SeverityLevel from a name.  Names in capital letters
		/// are mapped to the matching constant.  Unrecognized names and
		/// <i>null</i> map to TRACE.
		///
    	/// </summary>
		/// <param name="name">The name of a SeverityLevel.
		///
    	/// </param>
		/// <returns>One of the SeverityLevel constants.
		///
    	/// </returns>
		public static SeverityLevel getLevelByName(System.String name)
		{
            // Null and unknown names fall back to TRACE, the most verbose level apart from ALL.
            // Matching is exact and case-sensitive, so "info" also gives TRACE.
            if (name == null)
                return SeverityLevel.TRACE;
            if (name.Equals("OFF"))
                return OFF;
            if (name.Equals("FATAL"))
                return FATAL;
			if (name.Equals("ERROR"))
				return ERROR;
			if (name.Equals("WARN"))
				return WARN;
			if (name.Equals("INFO"))
				return INFO;
			if (name.Equals("VERBOSE"))
				return VERBOSE;
			if (name.Equals("DEBUG"))
				return DEBUG;
			if (name.Equals("TRACE"))
				return TRACE;
			if (name.Equals("ALL"))
				return ALL;
			return TRACE;
		}
	}
}

using System;

namespace com.melsabex.introscope.spec.server
{
	/// <summary> <p>Some useful constants we use in our specifiers.</p>
	/// 
	/// </summary>
	public abstract class KESESpecifierConstants
	{
		/// <summary>
		/// This is the subordination separator, which is used to separate
		/// resources from one another when they are peers and one is subordinate
		/// to another.
		/// 
		/// <p>For example, in the specifier "Backend|Host|Process|Metric" the
		/// '|' characters are this kind of separator.</p>
		/// 
		/// </summary>
		public static readonly char kResourceSeparatorChar = '|';
		/// <summary>
		/// The same as kResourceSeparatorChar, but used frequently to
		/// avoid the necessity of converting the separator char to a string.
		/// </summary>
		public static readonly System.String kResourceSeparatorString = new System.String(new char[]{kResourceSeparatorChar});

		/// <summary>
		/// The segment separator has the same value as kResourceSeparatorChar.
		/// </summary>
		public const char kSegmentSeparatorChar = '|';
		/// <summary>
		/// Declared const, so the value is copied into calling assemblies when they compile; the
		/// static readonly fields are read at run time instead.
		/// </summary>
		public const System.String kSegmentSeparatorString = "|";

		/// <summary>
		/// This is the metric separator, which is used to separate the
		/// hierarchy of enclosing metrics within a list of resources, and also
		/// the metric part of this specifier from the resources that precede it.
		/// 
		/// <p>For example:
		/// In our example "Backend|Host:Class:Method*JDBC|Execute|Rate"
		/// the ':' characters are this kind of separator
		/// 
		/// </p>
		/// </summary>
		public static readonly char kMetricSeparatorChar = ':';
		/// <summary>
		/// The same as kMetricSeparatorChar, but used frequently to
		/// avoid the necessity of converting the separator char to a string.
		/// </summary>
		public static readonly System.String kMetricSeparatorString = ":";
		

		/// <summary>
		/// This is the metric substitute separator, which has the same value
		/// as the metric separator.
		/// 
		/// <p>For example:
		/// In our example "Backend|Host:Class:Method*JDBC|Execute|Rate"
		/// the ':' characters are this kind of separator
		/// 
		/// </p>
		/// </summary>
		public static readonly char kMetricSubstituteSeparatorChar = ':';
		/// <summary>
		/// The same as kMetricSubstituteSeparatorChar, but used frequently to
		/// avoid the necessity of converting the separator char to a string.
		/// </summary>
		public static readonly System.String kMetricSubstituteSeparatorString = ":";
		
		/// <summary> <p>A string that would represent all kinds of separator
		/// characters. Useful for parsing.</p>
		/// 
		/// </summary>
		public static readonly System.String kESETokenSeparators = "|:";
        
        /// <summary>
        /// This is the attribute separator.  It is used to separate a metric's value
        /// from a metric's attributes
        /// </summary>
        public const char kAttributeSeparatorChar = ':';

        /// <summary>
        /// This is the attribute separator.  It is used to separate a metric's value
        /// from a metric's attributes
        /// </summary>
        public const System.String kAttributeSeparatorString = ":";

        /// <summary>
        /// This is the IPV6 escape separator.  It is used to format IPv6 addresses
        /// to make them display nicely in the directory.
        /// </summary>
        public const char kIpv6EscapeSeparatorChar = '-';
        
        /// <summary>
        /// This is the IPv6 escape seperator.  It is used to format IPv6 addresses
        /// to make them display nicely in the directory
        /// </summary>
        public const System.String kIpv6EscapeSeparatorString = "-";
        
        /// <summary>
        /// Percent is a substitute for the attribute separator.
        /// </summary>
        public const char kAttributeSubstituteSeparatorChar = '%';

        /// <summary>
        /// Percent is a substitute for the attribute separator.
        /// </summary>
        public const System.String kAttributeSubstituteSeparatorString = "%";

		/// <summary>
		/// Protected constructor: the class only holds constants and is meant to be inherited, not
		/// created.
		/// </summary>
		protected KESESpecifierConstants()
		{
		}
	}
}

using System.IO;
using log4net;
using log4net.Core;
using log4net.Util;

namespace log4net.Util
{
	/// <summary>
	/// Maintains a count of the number of bytes written using write operations
	/// </summary>
	public partial class CountingQuietTextWriter : QuietTextWriter
	{
		/// <summary>
		/// Construct a CountingQuietTextWriter instance
		/// </summary>
		/// <param name="writer">is a <see cref="TextWriter"/> that will be used to
		/// actually write the characters out.</param>
		/// <param name="errorHandler">an <see cref="IErrorHandler"/> to report errors to</param>
		public CountingQuietTextWriter(TextWriter writer, IErrorHandler errorHandler) : base(writer, errorHandler) 
		{
			// Starts at zero whatever the writer already holds, so earlier output is not counted.
			m_countBytes = 0;
		}

		/// <summary>
		/// Gets or sets the total number of bytes written.
		/// </summary>
		public long Count 
		{
			get { return m_countBytes; }
			// Callers may overwrite the total, for example resetting it to 0 or starting from a
			// known size.
			set { m_countBytes = value; }
		}
	}
}

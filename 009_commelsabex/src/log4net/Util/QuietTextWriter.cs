using System;
using System.IO;
using log4net.Core;

namespace log4net.Util
{
	/// <summary>
	/// Extends <see cref="TextWriter"/> by allowing a different <see cref="IErrorHandler"/> to be
	/// plugged-in to quietly absorb write failures.
	/// </summary>
	public partial class QuietTextWriter : TextWriterAdapter 
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="writer">is a <see cref="TextWriter"/> that will be used to
		/// write to a <see cref="StreamWriter"/> that will actually write the characters
		/// out.</param>
		/// <param name="errorHandler">an <see cref="IErrorHandler"/> to report errors on</param>
		/// <remarks>
		/// <para>
		/// Create a new QuietTextWriter using a TextWriter and an error handler
		/// </para>
		/// </remarks>
		public QuietTextWriter(TextWriter writer, IErrorHandler errorHandler) : base(writer) 
		{
			// Every Write catch calls m_errorHandler without a null test, so a null handler would
			// turn a write failure into a NullReferenceException.
			if (errorHandler == null) 
			{
				throw new ArgumentNullException("errorHandler");
			}

			ErrorHandler = errorHandler;
		}

		#endregion Constructors

		#region Public Instance Properties

		/// <summary>
		/// Gets or sets the error handler that all errors are reported to.
		/// </summary>
		/// <value>
		/// The error handler that all errors are reported to.
		/// </value>
		/// <remarks>
		/// <para>
		/// Gets or sets the error handler that all errors are reported to.
		/// </para>
		/// </remarks>
		public IErrorHandler ErrorHandler 
		{
			get { return m_errorHandler; }

			set 
			{ 
				// The same rule applies to replacement handlers, so the handler is never null
				// after construction.
				if (value == null) 
				{
					throw new ArgumentNullException("value");
				}

				m_errorHandler = value; 
			}
		}

		/// <summary>
		/// Gets a value indicating whether this writer is closed.
		/// </summary>
		/// <value><c>true</c> if this writer is closed, otherwise <c>false</c>.</value>
		/// <remarks>
		/// <para>
		/// Gets a value indicating whether this writer is closed. Once closed,
		/// a writer cannot be re-opened.
		/// </para>
		/// </remarks>
		public bool Closed 
		{
			get { return m_closed; }
		}

        #endregion Public Instance Properties

		#region Override TextWriterAdapter
		#region Override Write implemenentation

		/// <summary>
		/// Writes a character to the wrapped TextWriter
		/// </summary>
		/// <param name="value">the value to write to the TextWriter</param>
		/// <remarks>
		/// <para>
		/// Writes a character to the wrapped TextWriter.
		/// On failure, the associated <see cref="IErrorHandler"/> is notified.
		/// </para>
		/// </remarks>
		override public void Write(char value) 
		{
			// Failures from the wrapped writer go to the handler and are not rethrown, so the
			// caller carries on as if the write succeeded.
			try 
			{
				base.Write(value);
			}
			catch (Exception e) 
			{
				m_errorHandler.Error("Failed to write [" + value + "].", e, ErrorCode.WriteFailure);
			}
		}

		/// <summary>
		/// Writes a buffer to the underlying TextWriter.
		/// </summary>
		/// <param name="buffer">the buffer to write to the TextWriter</param>
		/// <param name="index">the start index to write from</param>
		/// <param name="count">the number of characters to write</param>
		/// <remarks>
		/// <para>
		/// Writes a buffer to the underlying TextWriter.
		/// On failure, the associated <see cref="IErrorHandler"/> is notified.
		/// </para>
		/// </remarks>
		override public void Write(char[] buffer, int index, int count) 
		{
			// The message omits the buffer contents and only records that the write failed.
			try 
			{
				base.Write(buffer, index, count);
			}
			catch (Exception e) 
			{
				m_errorHandler.Error("Failed to write buffer.", e, ErrorCode.WriteFailure);
			}
		}
		
		/// <summary>
		/// Writes a string to the underlying TextWriter.
		/// </summary>
		/// <param name="value">the value to write to the TextWriter</param>
		/// <remarks>
		/// <para>
		/// Writes a string to the underlying TextWriter.
		/// On failure, the associated <see cref="IErrorHandler"/> is notified.
		/// </para>
		/// </remarks>
		override public void Write(string value) 
		{
			try 
			{
				base.Write(value);
			}
			catch (Exception e) 
			{
				// A null value concatenates as empty text, giving "Failed to write []." instead of
				// throwing.
				m_errorHandler.Error("Failed to write [" + value + "].", e, ErrorCode.WriteFailure);
			}
		}

		#endregion Override Write implementation
			
		#region Override Close implementation

		/// <summary>
		/// Closes the underlying TextWriter.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Marks this writer as closed, then closes the underlying TextWriter.
		/// </para>
		/// </remarks>
		override public void Close() 
		{
			// The flag is set before closing the wrapped writer, so Closed reads true even if that
			// close throws.
			m_closed = true;
			base.Close();
		}

        #endregion Override Close implementation
        #endregion Override TextWriterAdapter
    } // class QuietTextWriter
}

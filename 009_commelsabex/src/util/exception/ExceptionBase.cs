using System;

namespace com.melsabex.util.exception
{
	/// <summary>
	/// <b>This class is used to allow Exceptions to chain exceptions causing them.
	/// The motivation behind this is described in the paper 
	/// "Exceptions Revisited: A Unifying Model". Essentially the problem 
	/// with the java.lang.Exception class supplied by Sun is in the getMessage() 
	/// method, which only gets the message from the instantiating throwable, not 
	/// the throwable that propagated (wrapped) upwards. In other words, 
	/// you can create a new exception, wrapping the exception causing the 
	/// problem, and in code that needs to know the exception causing 
	/// the problem, call the getMessage() method it, rather than the 
	/// getCause().getMessage()(which breaks when a user
	/// of this class overrides getMessage() and getCause()). </b>
	/// 
	/// The advantages of using this class over <code>AChainingError</code> are:
	/// <ol>
	///	<li>It is checked by the java.lang.Exception marker interface.</li>
	///	<li>Only requires a single <code>if (e instanceof AChainingException)</code> to check for
	///	    the getCause() method.
	/// </ol>
	/// 
	/// The disadvantages of using this class over <code>AChainingError</code> are:
	/// <ol>
	///	<li>All calling code must be instrumented to deal with either a <code>AChainingException</code> or
	///     <code>java.lang.Exception</code> being thrown, and the latter must be cast appropriately to
	///     use getCause() functionality.</li>
	/// </ol>
	/// </summary>
	public class AChainingError : System.ApplicationException 
	{
		/// <summary>
		/// Constructs a default AChainingError.
		/// </summary>
		protected AChainingError() : base()
		{
		}

		/// <summary>
		/// Constructs a new AChainingError with the specified reason.
		/// </summary>
		protected AChainingError(System.String message) : base(message)
		{
		}

		/// <summary>
		/// Constructs a new AChainingError with the specified reason and the specified cause
		/// (throwable that caused the constructed AChainingError object to be created).
		/// </summary>
		protected AChainingError(System.Exception cause) : base("", cause)
		{
		}

		/// <summary>
		/// Constructs a new AChainingError with the specified reason and the specified cause
		/// (throwable that caused the constructed AChainingError object to be created).
		/// </summary>
		protected AChainingError(System.String message, System.Exception cause) : base(message, cause)
		{
		}
		
		/// <summary>
		/// Returns an error message string containing the excetpion or error within which
		/// this error/exception is wrapped.
		/// </summary>
		/// <returns > The message from the exception causing this error/exception.</returns>
		public System.Exception getCause()
		{
			// Null when the exception was built without a cause. The (cause) constructor sets an
			// empty message rather than null.
			return this.InnerException;
		}
	}

	/// <summary>
	/// <b>This class is used to allow Exceptions to chain exceptions causing them.
	/// The motivation behind this is described in the paper 
	/// "Exceptions Revisited: A Unifying Model". Essentially the problem 
	/// with the java.lang.Exception class supplied by Sun is in the getMessage() 
	/// method, which only gets the message from the instantiating throwable, not 
	/// the throwable that propagated (wrapped) upwards. In other words, 
	/// you can create a new exception, wrapping the exception causing the 
	/// problem, and in code that needs to know the exception causing 
	/// the problem, call the getMessage() method it, rather than the 
	/// getCause().getMessage()(which breaks when a user
	/// of this class overrides getMessage() and getCause()). </b>
	/// 
	/// The advantages of using this class over <code>AChainingError</code> are:
	/// <ol>
	///	<li>It is checked by the java.lang.Exception marker interface.</li>
	///	<li>Only requires a single <code>if (e instanceof AChainingException)</code> to check for
	///	    the getCause() method.
	/// </ol>
	/// 
	/// The disadvantages of using this class over <code>AChainingError</code> are:
	/// <ol>
	///	<li>All calling code must be instrumented to deal with either a <code>AChainingException</code> or
	///     <code>java.lang.Exception</code> being thrown, and the latter must be cast appropriately to
	///     use getCause() functionality.</li>
	/// </ol>
	/// </summary>
	public class AChainingException : System.ApplicationException
	{
		/// <summary>
		/// Constructs a default AChainingException.
		/// </summary>
		protected AChainingException() : base()
		{
		}
		
		/// <summary>
		/// Constructs a new AChainingException with the specified reason.
		/// </summary>
		protected AChainingException(System.String message) : base(message)
		{
		}

		/// <summary>
		/// Constructs a new AChainingException with the specified reason and the specified cause
		/// (throwable that caused the constructed AChainingException object to be created).
		/// </summary>
		protected AChainingException(System.Exception cause) : base("", cause)
		{
		}

		/// <summary>
		/// Constructs a new AChainingException with the specified reason and the specified cause
		/// (throwable that caused the constructed AChainingException object to be created).
		/// </summary>
		protected AChainingException(System.String message, System.Exception cause) : base(message, cause)
		{
		}

		/// <summary>
		/// Returns an error message string containing the excetpion or error within which
		/// this error/exception is wrapped.
		/// </summary>
		/// <returns > The message from the exception causing this error/exception.</returns>
		public System.Exception getCause()
		{
			// Same behaviour as AChainingError: returns InnerException, which may be null.
			return this.InnerException;
		}
	}
	
	/// <summary>
	/// <b>This class is used to allow RuntimeExceptions to chain exceptions causing them.
	/// The motivation behind this is described in the paper 
	/// "Exceptions Revisited: A Unifying Model". Essentially the problem 
	/// with the java.lang.Exception class supplied by Sun is in the getMessage() 
	/// method, which only gets the message from the instantiating throwable, not 
	/// the throwable that propagated (wrapped) upwards. In other words, 
	/// you can create a new exception, wrapping the exception causing the 
	/// problem, and in code that needs to know the exception causing 
	/// the problem, call the getMessage() method it, rather than the 
	/// getCause().getMessage()(which breaks when a user
	/// of this class overrides getMessage() and getCause()). </b>
	/// </summary>
	public class AChainingRuntimeException : System.ApplicationException
	{
		/// <summary>
		/// Constructs a default AChainingRuntimeException.
		/// </summary>
		protected AChainingRuntimeException() : base()
		{
		}
		
		/// <summary>
		/// Constructs a new AChainingRuntimeException with the specified reason.
		/// </summary>
		protected AChainingRuntimeException(System.String message) : base(message)
		{
		}

		/// <summary>
		/// Constructs a new AChainingRuntimeException with the specified reason and the specified cause
		/// (throwable that caused the constructed AChainingRuntimeException object to be created).
		/// </summary>
		protected AChainingRuntimeException(System.Exception cause) : base("", cause)
		{
		}

		/// <summary>
		/// Constructs a new AChainingRuntimeException with the specified reason and the specified cause
		/// (throwable that caused the constructed AChainingRuntimeException object to be created).
		/// </summary>
		protected AChainingRuntimeException(System.String message, System.Exception cause) : base(message, cause)
		{
		}
		
		/// <summary>
		/// Returns the exception within which this exception is wrapped.
		/// </summary>
		public System.Exception getCause()
		{
			// Null unless the exception was built with a cause.
			return this.InnerException;
		}
	}	
}

using System;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.extension
{
	
	
	/// <summary>
	/// An exception that indicates that a duplicate dynamic class has been detected during the
	/// registration process.  This is an instrumentation exception since it is generated while
    /// handling a method of an instrumented class.
	/// </summary>
	public sealed class DuplicateDynamicClassException : ALocalizableException
	{
		/// <summary>
		/// Kept for serialization compatibility.
		/// </summary>
		private const long serialVersionUID = 6732987289885797861L;
		
		public DuplicateDynamicClassException(ILocalizableMessage userMessage) : base(userMessage)
		{
		}


		public DuplicateDynamicClassException(System.Exception cause, ILocalizableMessage userMessage) : base(cause, userMessage)
		{
		}


		public DuplicateDynamicClassException(String internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage)
		{
		}


		public DuplicateDynamicClassException(String internalMessage, System.Exception cause, ILocalizableMessage userMessage) : base(internalMessage, cause, userMessage)
		{
		}
	}
}

/*
 * Exception type for transaction trace code that carries a localizable message; the second
 * constructor also takes a separate internal message string, and both constructors pass their
 * arguments unchanged to ALocalizableException.
 */
using System;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>This is a custom exception thrown by transaction trace code.
	/// </summary>
	public class TransactionTraceException:ALocalizableException
	{
		private const long serialVersionUID = 378631758244587244L;
		
		public TransactionTraceException(ILocalizableMessage message):base(message)
		{
		}
		
		public TransactionTraceException(System.String internalMessage, ILocalizableMessage message) : base(internalMessage, message)
		{
		}
	}
}

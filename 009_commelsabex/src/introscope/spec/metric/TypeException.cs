/*
 * Signals a metric type error. Every constructor that lacks a user message supplies one keyed
 * "Unknown_Error". The no-argument and string-only forms chain through this class's own
 * constructors before reaching ESEException.
 */
namespace com.melsabex.introscope.spec.metric
{
	
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using SimpleLocalizableMessage = com.melsabex.util.text.SimpleLocalizableMessage;
	
	public class TypeException:ESEException
	{
		private const long serialVersionUID = - 7251143665245111724L;
		
		public TypeException() : this(new SimpleLocalizableMessage("Unknown_Error"))
		{
		}
		public TypeException(string internalMessage):this(internalMessage, new SimpleLocalizableMessage("Unknown_Error"))
		{
		}
		public TypeException(ILocalizableMessage message):base(message)
		{
		}
		public TypeException(string internalMessage, ILocalizableMessage message):base(internalMessage, message)
		{
		}
		/// <summary>
		/// Keeps the cause t alongside the internal message, with the same default user message.
		/// </summary>
		public TypeException(string internalMessage, System.Exception t):base(internalMessage, t, new SimpleLocalizableMessage("Unknown_Error"))
		{
		}
	}
}

namespace com.melsabex.introscope.spec.metric
{
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;

	/// <summary>
	/// Thrown when a metric name, a resource path or an agent name does not follow the naming
	/// syntax ("Segment|Segment:Metric", segments neither empty nor holding ':').
	/// </summary>
	public class BadlyFormedNameException : NameException
	{
		private const long serialVersionUID = -2412829585553411392L;

		public BadlyFormedNameException() : base()
		{
		}

		public BadlyFormedNameException(string internalMessage) : base(internalMessage)
		{
		}

		public BadlyFormedNameException(string internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage)
		{
		}
	}
}

/*
 * Signals a bean configuration failure as an IsengardException, offering empty, message-only and
 * message-with-cause constructors.
 */
namespace com.melsabex.isengard.container.beans
{
	public class BeanConfigurationException : IsengardException
	{
		private const long serialVersionUID = 5107507935040708626L;

		public BeanConfigurationException()
		{
		}

		public BeanConfigurationException(string message) : base(message)
		{
		}

		public BeanConfigurationException(string message, System.Exception t) : base(message, t)
		{
		}
	}
}

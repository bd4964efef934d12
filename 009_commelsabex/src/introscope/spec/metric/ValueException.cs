/*
 * Carries a localizable message, optionally with an internal message string, and passes both
 * unchanged to the ESEException base constructors.
 */
using System;
using com.melsabex.util.text;
namespace com.melsabex.introscope.spec.metric
{

	public class ValueException:ESEException
	{
		private const long serialVersionUID = 5039746070733986755L;
		public ValueException(ILocalizableMessage message):base(message)
		{
		}
		
		public ValueException(System.String internalMessage, ILocalizableMessage message):base(internalMessage, message)
		{
		}
	}
}

/*
 * Declares a sealed exception that is created with or without a message and adds no other state.
 */
using System;

namespace com.melsabex.introscope.agent
{
	public sealed class InformationNotAvailableException : Exception
	{
		private const long serialVersionUID = 5896734271697203916L;

		public InformationNotAvailableException()
		{
		}

		public InformationNotAvailableException(System.String message):base(message)
		{
		}
	}
}

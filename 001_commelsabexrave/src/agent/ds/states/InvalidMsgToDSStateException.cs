/*
 * Exception the base data source state throws when a state receives an event or exception it does
 * not handle.
 */
using System;
using com.melsabex.rave.spec;

namespace com.melsabex.rave.agent.ds.states
{
	public class InvalidMsgToDSStateException : ARaveRuntimeException
	{
		private const long serialVersionUID = 1L;
		
		public InvalidMsgToDSStateException(System.String message) :
		base(message)
		{
		}
	}
}

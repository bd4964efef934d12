/*
 * Exception whose message names users missing from a required local group.
 */
using System;

namespace WelraLia
{
	public class NotInGroupException : Exception
	{
		public NotInGroupException(string message)
			: base(message)
		{
		}
	}
}

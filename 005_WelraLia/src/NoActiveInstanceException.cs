using System;

namespace WelraLia
{
	/// <summary>
	/// overrides exception for no active process found
	/// </summary>
	public class NoActiveInstanceException : Exception
	{
		public NoActiveInstanceException(string message)
			: base(message)
		{
		}
	}
}

using System;

namespace com.melsabex.isengard.postoffice
{
	/// <summary>
	/// A post office name was added twice to the same hub.
	/// </summary>
	[Serializable]
	public class PostOfficeAlreadyExistsError : Exception
	{
		public PostOfficeAlreadyExistsError(String message) : base(message)
		{
		}
	}
}

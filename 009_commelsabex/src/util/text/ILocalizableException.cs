namespace com.melsabex.util.text
{
	/// <summary>An exception that carries a message meant for the user, to be localized.</summary>
	public interface ILocalizableException
	{
		/// <returns>the user message, or null when there is none</returns>
		ILocalizableMessage ILocalizableException_getLocalizableMessage();
	}
}

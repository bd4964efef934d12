using System.Globalization;

namespace com.melsabex.util.text
{
	/// <summary>
	/// A message that is turned into text only when shown, through a string localizer, so it
	/// can be shown in the reader's language.
	/// </summary>
	public interface ILocalizableMessage
	{
		/// <returns>the message in the current culture</returns>
		string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer);

		/// <returns>the message in the given culture</returns>
		string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer, CultureInfo locale);
	}
}

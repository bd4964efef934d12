using System.Globalization;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.text
{
	/// <summary> This class implements the ILocalizableMessage interface in the most basic way.
	/// It simple calls "getLocalizedString(messageKey)" on the passed in StringLocalizer.
	/// </summary>
	public class SimpleLocalizableMessage : ILocalizableMessage, SerializableGlue
	{
		/// <summary>
		/// Keep this value unchanged while the stored form stays compatible.
		/// </summary>
		private const long serialVersionUID = 1010591768381890918L;
		private string fMessageKey;
		
		/// <summary>
		/// The key is kept as given; what a missing or null key shows is up to the localizer.
		/// </summary>
		public SimpleLocalizableMessage(string messageKey)
		{
			fMessageKey = messageKey;
		}
		
		public virtual string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer)
		{
			return ILocalizableMessage_getLocalizedMessage(localizer, CoreCompat.CurrentCulture);
		}
		
		public virtual string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer, CultureInfo locale)
		{
			// The key is looked up on every call, so the result follows the locale passed in and
			// is never cached.
			return localizer.IStringLocalizer_getLocalizedString(locale, fMessageKey);
		}
	}
}

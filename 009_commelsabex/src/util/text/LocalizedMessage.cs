/*
 * Wraps text that is already final as an ILocalizableMessage: both overloads ignore the localizer
 * and locale and return the stored string, which externalization writes and reads as one UTF
 * string.
 */
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.text
{
	/// <summary> This ILocalizableMessage simply returns itself as the localized message.
	/// </summary>
	public class LocalizedMessage : ILocalizableMessage, ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 8533730963758294514L;
		private string fMessage;
		
		public LocalizedMessage()
		{
		}
		
		public LocalizedMessage(string message)
		{
			// Null becomes the text "null", so fMessage is non-null after this constructor and
			// writeExternal always gets a string.
			if (message == null)
			{
				message = "null";
			}
			fMessage = message;
		}
		
		public virtual string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer, System.Globalization.CultureInfo locale)
		{
			return fMessage;
		}
		
		public virtual string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer)
		{
			return fMessage;
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			fMessage = in_Renamed.readUTF();
		}
		
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeUTF(fMessage);
		}
	}
}

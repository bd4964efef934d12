/*
 * Builds a message from a resource key plus ordered parameters, each held as an
 * ILocalizableMessage, so that some parameters are looked up through the localizer and others pass
 * through as literal text. The string-based constructors turn each parameter into a
 * SimpleLocalizableMessage (a key to look up) or a LocalizedMessage (literal text), chosen by a
 * matching flag or literal by default. The ILocalizableMessage-based constructors store the given
 * objects as they are. When the message is rendered, every parameter is localized with the same
 * localizer and locale, and the resulting strings are passed with the key to the localizer's
 * formatting call. Externalization writes the key and then the parameter array, and reads them
 * back in that order.
 */
using System.Globalization;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.wilyassert;

namespace com.melsabex.util.text
{
	/// <summary> This ILocalizableMessage performs localization on the parameters, if they require
	/// localization, and inserts them into the formatted version of the localized messageKey.
	/// </summary>
	public class FormattedLocalizableMessage : ILocalizableMessage, ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 4053469815997991262L;
		/// <summary>
		/// Parameterless form used before readExternal; fKey and fParameters stay null until
		/// readExternal assigns them.
		/// </summary>
		public FormattedLocalizableMessage()
		{
		}
		private string fKey;
		/// <summary>
		/// Order matters: element i becomes formatting argument i in
		/// ILocalizableMessage_getLocalizedMessage.
		/// </summary>
		private ILocalizableMessage[] fParameters;
		
		/// <summary>
		/// The flag array is indexed alongside stringParameters, so it must be at least as long or
		/// the loop throws IndexOutOfRangeException; extra flags are ignored.
		/// </summary>
		public FormattedLocalizableMessage(string messageKey, string[] stringParameters, bool[] parametersNeedLocalization)
		{
			fKey = messageKey;
			fParameters = new ILocalizableMessage[stringParameters.Length];
			for (int i = 0; i < stringParameters.Length; i++)
			{
				// True means the string is a resource key resolved by the localizer at render
				// time; false means it is used as literal text.
				if (parametersNeedLocalization[i])
				{
					fParameters[i] = new SimpleLocalizableMessage(stringParameters[i]);
				}
				else
				{
					// LocalizedMessage stores a null parameter as the text "null", so a null
					// string here renders as that word rather than failing.
					fParameters[i] = new LocalizedMessage(stringParameters[i]);
				}
			}
		}
		
		/// <summary>
		/// Same result as the flag-taking constructor with every flag false: all parameters are
		/// literal text.
		/// </summary>
		public FormattedLocalizableMessage(string messageKey, string[] stringParameters)
		{
			fKey = messageKey;
			fParameters = new ILocalizableMessage[stringParameters.Length];
			for (int i = 0; i < stringParameters.Length; i++)
			{
				fParameters[i] = new LocalizedMessage(stringParameters[i]);
			}
		}

		/// <summary>
		/// This overload asserts that the parameter array is not null, which also covers the one- to
		/// four-parameter ILocalizableMessage overloads below when assertions are active. The array
		/// is stored without copying, so later changes by the caller show up
		/// in the message.
		/// </summary>
		public FormattedLocalizableMessage(string messageKey, ILocalizableMessage[] parameters)
		{
			Assertion.melsabexAssert(parameters != null);
			fKey = messageKey;
			fParameters = parameters;
		}
		
		/// <summary>
		/// The fixed-arity flag overloads pack their arguments into parallel arrays and chain to
		/// the array constructor above, so the arrays always match in length.
		/// </summary>
		public FormattedLocalizableMessage(string messageKey, string parameterOne, bool parameterOneNeedsLocalization):this(messageKey, new string[]{parameterOne}, new bool[]{parameterOneNeedsLocalization})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization):this(messageKey, new string[]{parameterOne, parameterTwo}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization):this(messageKey, new string[]{parameterOne, parameterTwo, parameterThree}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization, string parameterFour, bool parameterFourNeedsLocalization):this(messageKey, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization, parameterFourNeedsLocalization})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization, string parameterFour, bool parameterFourNeedsLocalization, string parameterFive, bool parameterFiveNeedsLocalization):this(messageKey, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization, parameterFourNeedsLocalization, parameterFiveNeedsLocalization})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization, string parameterFour, bool parameterFourNeedsLocalization, string parameterFive, bool parameterFiveNeedsLocalization, string parameterSix, bool parameterSixNeedsLocalization):this(messageKey, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization, parameterFourNeedsLocalization, parameterFiveNeedsLocalization, parameterSixNeedsLocalization})
		{
		}
		
		/// <summary>
		/// The string-only overloads pass false for every flag; for example, ("Key", "a", "b")
		/// yields two LocalizedMessage parameters that render as "a" and "b" unchanged.
		/// </summary>
		public FormattedLocalizableMessage(string messageKey, string parameterOne):this(messageKey, parameterOne, false)
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, string parameterTwo):this(messageKey, parameterOne, false, parameterTwo, false)
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, string parameterTwo, string parameterThree):this(messageKey, parameterOne, false, parameterTwo, false, parameterThree, false)
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, string parameterTwo, string parameterThree, string parameterFour):this(messageKey, parameterOne, false, parameterTwo, false, parameterThree, false, parameterFour, false)
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive):this(messageKey, parameterOne, false, parameterTwo, false, parameterThree, false, parameterFour, false, parameterFive, false)
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix):this(messageKey, parameterOne, false, parameterTwo, false, parameterThree, false, parameterFour, false, parameterFive, false, parameterSix, false)
		{
		}
		
		/// <summary>
		/// The ILocalizableMessage overloads wrap their arguments in a new array and chain to the
		/// array constructor, so they also go through its null assertion.
		/// </summary>
		public FormattedLocalizableMessage(string messageKey, ILocalizableMessage parameterOne):this(messageKey, new ILocalizableMessage[]{parameterOne})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, ILocalizableMessage parameterOne, ILocalizableMessage parameterTwo):this(messageKey, new ILocalizableMessage[]{parameterOne, parameterTwo})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, ILocalizableMessage parameterOne, ILocalizableMessage parameterTwo, ILocalizableMessage parameterThree):this(messageKey, new ILocalizableMessage[]{parameterOne, parameterTwo, parameterThree})
		{
		}
		
		public FormattedLocalizableMessage(string messageKey, ILocalizableMessage parameterOne, ILocalizableMessage parameterTwo, ILocalizableMessage parameterThree, ILocalizableMessage parameterFour):this(messageKey, new ILocalizableMessage[]{parameterOne, parameterTwo, parameterThree, parameterFour})
		{
		}

		/// <summary>
		/// Delegates with CoreCompat.CurrentCulture as the locale, so both overloads share one
		/// formatting path.
		/// </summary>
		public virtual string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer)
		{
			return ILocalizableMessage_getLocalizedMessage(localizer, CoreCompat.CurrentCulture);
		}
		
		/// <summary>
		/// Each parameter is localized first, in array order, and then the key is formatted with
		/// those strings. For example, with key "K" and parameters
		/// [SimpleLocalizableMessage("Space"), LocalizedMessage("3")], the arguments are the
		/// localizer's string for "Space" in this locale and "3", passed as
		/// IStringLocalizer_getFormattedLocalizedString(locale, "K", args). A null element in
		/// fParameters throws when it is dereferenced.
		/// </summary>
		public virtual string ILocalizableMessage_getLocalizedMessage(IStringLocalizer localizer, CultureInfo locale)
		{
			string[] parameters = new string[fParameters.Length];
			for (int i = 0; i < fParameters.Length; i++)
			{
				parameters[i] = fParameters[i].ILocalizableMessage_getLocalizedMessage(localizer, locale);
			}
			return localizer.IStringLocalizer_getFormattedLocalizedString(locale, fKey, parameters);
		}
		
		/// <summary>
		/// Must read in the same order writeExternal writes: the key as a UTF string, then the
		/// parameter array as one object. The cast throws if the stored object is not an
		/// ILocalizableMessage[].
		/// </summary>
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			fKey = in_Renamed.readUTF();
			fParameters = (ILocalizableMessage[]) in_Renamed.readObject();
		}
		
		/// <summary>
		/// The whole parameter array goes through writeObject, so each element is serialized by its
		/// own type's mechanism.
		/// </summary>
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeUTF(fKey);
			out_Renamed.writeObject(fParameters);
		}
	}
}

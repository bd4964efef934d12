using Thread = System.Threading.Thread;

namespace com.melsabex.util.text
{
	/// <summary> This class should contain general methods that are useful for text processing.
	/// This class' constructor is private since this is really more a "namespace", and shouldn't
	/// be instantiated. But you can call the static methods.
	/// </summary>
	public class TextUtilities
	{
		/// <summary>
		/// These are shared single instances; they hold only a key and are looked up again on each
		/// use, so one instance serves every locale.
		/// </summary>
		private static readonly ILocalizableMessage kSpaceLocalizableMessage;
		private static readonly ILocalizableMessage kSentenceTerminatorLocalizableMessage;
		private static readonly ILocalizableMessage kNewlineLocalizableMessage;
		/// <summary>
		/// Created once for the default locale when the class is first used, so later changes to
		/// the current culture do not affect getFormattedNumber.
		/// </summary>
		private static readonly SupportClass.TextNumberFormat kNumberFormatter;
		
		private TextUtilities()
		{
		}
		
		public static ILocalizableMessage getSpaceLocalizableMessage()
		{
			return kSpaceLocalizableMessage;
		}
		
		public static ILocalizableMessage getSentenceTerminatorLocalizableMessage()
		{
			return kSentenceTerminatorLocalizableMessage;
		}
		
		public static ILocalizableMessage getNewLineLocalizableMessage()
		{
			return kNewlineLocalizableMessage;
		}

		/// <summary>
		/// Returns number with separators based on the default locale.
		/// </summary>
		public static string getFormattedNumber(long number)
		{
			// Example: 1234567 comes out with the default locale's group separators, such as
			// "1,234,567" under a US English locale.
			return (kNumberFormatter.FormatLong(number));
		}
		
		//-----------------------------------------------------------------------------
		// Static Initializers
		//-----------------------------------------------------------------------------
		static TextUtilities()
		{
			// The static constructor runs before any member is used, so the getters never return
			// null.
			kNumberFormatter = SupportClass.TextNumberFormat.getTextNumberInstance();
			kSpaceLocalizableMessage = new SimpleLocalizableMessage("Space");
			kSentenceTerminatorLocalizableMessage = new SimpleLocalizableMessage("Sentence_Terminator");
			kNewlineLocalizableMessage = new SimpleLocalizableMessage("NewLine");
		}
	}
}

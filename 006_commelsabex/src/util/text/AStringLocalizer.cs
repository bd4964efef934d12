/*
 * Implements the IStringLocalizer overload family by funnelling every call into a few abstract
 * lookups that subclasses supply. Each culture-free overload fills in CoreCompat.CurrentCulture
 * and calls its culture-taking twin, fixed-arity overloads pack their arguments into arrays, and
 * flagged overloads first localize the parameters marked true. Formatted requests made through
 * these overloads end at the abstract getFormattedLocalizedString(locale, key, string[]), and
 * plain lookups end at the abstract getLocalizedString(locale, key). The class holds no state, so
 * the culture is read anew on each call and subclasses decide whether it matters.
 */
namespace com.melsabex.util.text
{
	using System.Text;
	
	/// <summary> Abstract base class of default IStringLocalizer implementations.  
	/// Provides functionality for node/metric naming and some organization of
	/// helper methods.  Implementation is delegated to subclasses.
	/// </summary>
	public abstract class AStringLocalizer : IStringLocalizer
	{
		/// <summary>
		/// Constant false; as a const its value is compiled into the code that reads it, so
		/// changing it requires that code to be rebuilt.
		/// </summary>
		protected internal const bool gDebugLocalizedStrings = false;
		
		public abstract string getLocalizedString(string key);
		/// <summary>
		/// Culture-taking lookup at which every IStringLocalizer_getLocalizedString call in this
		/// class ends, including each per-parameter lookup done for flagged parameters.
		/// </summary>
		protected internal abstract string getLocalizedString(System.Globalization.CultureInfo locale, string key);
		public abstract string getFormattedLocalizedString(string key, string[] parameters);
		/// <summary>
		/// Terminal point for the formatted overloads in this class; it receives the final
		/// parameter array, already localized wherever the flags asked for it.
		/// </summary>
		public abstract string getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string[] parameters);
		
		/// <summary> Called by methods that return localized Strings to format string locale in order to
		/// ID missing localized strings.
		/// </summary>
		protected internal static string formatLocalizedStringForDebugging(string localizedString, string key)
		{
			// Compares references, not contents: a lookup that falls back to returning its key
			// argument hands back that same instance, which marks the string as missing, while an
			// equal but separate string is treated as found. If both arguments are null the check
			// also matches and the key prints as empty.
			if ((System.Object) key == (System.Object) localizedString)
			{
				return "*** \"" + key + "\" not found ***";
			}
			// Uppercases with the current culture's rules before the underscores are woven in.
			System.Text.StringBuilder debugString = new System.Text.StringBuilder(localizedString.ToUpper());
			for (int i = 0; i < localizedString.Length; i++)
			{
				// Each pass inserts just after the original character now sitting at position 2i,
				// because every earlier insert shifts the text right by one. Example: "Abc"
				// becomes "ABC", then "A_BC", then "A_B_C" and finally "A_B_C_".
				debugString.Insert(2 * i + 1, '_');
			}
			return debugString.ToString();
		}
		
		/// <summary>
		/// Culture-free lookup: reads the current culture now and routes through the culture-taking
		/// overload, so a subclass overriding that one overload changes both paths.
		/// </summary>
		public virtual string IStringLocalizer_getLocalizedString(string key)
		{
			return IStringLocalizer_getLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key);
		}
		
		public virtual string IStringLocalizer_getLocalizedString(System.Globalization.CultureInfo locale, string key)
		{
			// Delegates straight to the subclass lookup; this class adds no caching or fallback of
			// its own.
			return getLocalizedString(locale, key);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string[] arguments)
		{
			// Reads the current culture and hands off to the culture-taking array overload, where
			// formatting is delegated to the subclass.
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, arguments);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string[] arguments)
		{
			// Entry point into the subclass formatter for every formatted overload below.
			return getFormattedLocalizedString(locale, key, arguments);
		}
		
		public virtual string[] IStringLocalizer_getLocalizedStrings(string[] keys)
		{
			return IStringLocalizer_getLocalizedStrings(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, keys);
		}
		
		public virtual string[] IStringLocalizer_getLocalizedStrings(System.Globalization.CultureInfo locale, string[] keys)
		{
			// A null keys array throws NullReferenceException here; an empty one yields an empty
			// result.
			int numberOfKeys = keys.Length;
			string[] localizedKeys = new string[numberOfKeys];
			
			for (int i = 0; i < numberOfKeys; i++)
			{
				// Results stay aligned with keys by index and all keys use the same culture; for
				// keys a and b the result holds the lookup of a followed by the lookup of b.
				localizedKeys[i] = IStringLocalizer_getLocalizedString(locale, keys[i]);
			}
			
			return localizedKeys;
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string[] parameters, bool[] parametersNeedLocalization)
		{
			// Reads the current culture once, and that single value is used both for the parameter
			// lookups and for the message lookup.
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameters, parametersNeedLocalization);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string[] parameters, bool[] parametersNeedLocalization)
		{
			// Builds a new array, so the caller's parameters array is left unmodified.
			string[] localizedParameters = new string[parameters.Length];
			// The loop is bounded by parameters, so the flags array must be at least as long;
			// extra flags are ignored and a shorter array throws IndexOutOfRangeException.
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parametersNeedLocalization[i])
				{
					// A flagged parameter is treated as a key and replaced by its localized text
					// in the same culture as the message; an unflagged one is passed through
					// unchanged.
					localizedParameters[i] = IStringLocalizer_getLocalizedString(locale, parameters[i]);
				}
				else
				{
					localizedParameters[i] = parameters[i];
				}
			}
			// Hands the mixed array to the unflagged array overload, which reaches the subclass
			// formatter.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, localizedParameters);
		}
		
		/// <summary>
		/// From here down each fixed-arity pair follows one pattern: the culture-free form supplies
		/// the current culture, and the culture-taking form packs parameterOne onward into an array
		/// in order, so parameterOne fills placeholder zero.
		/// </summary>
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameter)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameter);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameter)
		{
			// One-element array, so the template's placeholder {0} receives the parameter.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameter});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameter, bool parameterNeedsLocalization)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameter, parameterNeedsLocalization);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameter, bool parameterNeedsLocalization)
		{
			
			// Pairs the single parameter with its flag in parallel one-element arrays, reusing the
			// flagged array path.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameter}, new bool[]{parameterNeedsLocalization});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterOneNeedsLocalization, parameterTwo, parameterTwoNeedsLocalization);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization)
		{
			// Parameters and flags are packed in matching order so flag n governs parameter n; for
			// example, flags false then true localize only parameterTwo.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo, parameterThree});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterOneNeedsLocalization, parameterTwo, parameterTwoNeedsLocalization, parameterThree, parameterThreeNeedsLocalization);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo, parameterThree}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization, string parameterFour, bool parameterFourNeedsLocalization)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterOneNeedsLocalization, parameterTwo, parameterTwoNeedsLocalization, parameterThree, parameterThreeNeedsLocalization, parameterFour, parameterFourNeedsLocalization);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization, string parameterFour, bool parameterFourNeedsLocalization)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour}, new bool[]{parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization, parameterFourNeedsLocalization});
		}
		
		/// <summary>
		/// Flagged forms exist only up to four parameters; from five to seven the arguments are
		/// always substituted as given.
		/// </summary>
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix});
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix, string parameterSeven)
		{
			return IStringLocalizer_getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix, parameterSeven);
		}
		
		public virtual string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix, string parameterSeven)
		{
			// Seven is the largest fixed arity; more parameters need the array overload.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new string[]{parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix, parameterSeven});
		}
		
		/// <summary>
		/// Non-prefixed one- to three-parameter forms: culture-free ones default to the current
		/// culture and culture-taking ones forward to the matching IStringLocalizer_ overload, so
		/// both names produce identical results.
		/// </summary>
		public virtual string getFormattedLocalizedString(string key, string parameter)
		{
			return getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameter);
		}
		
		public virtual string getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameter)
		{
			// Forwards into the single-parameter IStringLocalizer_ form, which builds the array
			// and reaches the subclass formatter.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, parameter);
		}
		
		public virtual string getFormattedLocalizedString(string key, string parameterOne, string parameterTwo)
		{
			return getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo);
		}
		
		public virtual string getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo)
		{
			return IStringLocalizer_getFormattedLocalizedString(locale, key, parameterOne, parameterTwo);
		}
		
		public virtual string getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree)
		{
			return getFormattedLocalizedString(com.melsabex.dotnetglue.CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree);
		}
		
		public virtual string getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree)
		{
			// Forwards to the three-parameter IStringLocalizer_ form; overriding that form in a
			// subclass changes both names, while overriding this one changes only direct calls to
			// it.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, parameterOne, parameterTwo, parameterThree);
		}
	}
}

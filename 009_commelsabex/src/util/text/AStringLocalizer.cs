using System.Resources;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue;
using System.Globalization;
using System;

namespace com.melsabex.util.text
{
	/// <summary>
	/// Every IStringLocalizer_ and convenience overload ends in one of the abstract methods below.
	/// A subclass supplies lookup and formatting once and inherits the rest. Overloads without a
	/// culture read CoreCompat.CurrentCulture on each call and pass it on; whether it changes the
	/// result is up to the subclass.
	/// </summary>
	public abstract class AStringLocalizer : IStringLocalizer
	{
		
		/// <summary>
		/// A const is substituted at compile time, so code reading it keeps the value false until
		/// it is recompiled.
		/// </summary>
		protected internal const bool gDebugLocalizedStrings = false;



		/// <summary>
		/// This class never calls this method or the key-and-array formatting method. Its own paths
		/// use the culture-taking ones, so results only agree with the interface methods if a
		/// subclass keeps both pairs consistent.
		/// </summary>
		public abstract System.String getLocalizedString(System.String key);
		
		protected internal abstract System.String getLocalizedString(System.Globalization.CultureInfo locale, System.String key);
		
		public abstract System.String getFormattedLocalizedString(System.String key, System.String[] parameters);
		
		public abstract System.String getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String[] parameters);
		
		protected internal static System.String formatLocalizedStringForDebugging(System.String localizedString, System.String key)
		{
			// This compares references, not text. The not-found text is returned only when the
			// very key instance came back, as the subclass's missing-key fallback returns it. A
			// found text that merely equals the key, in a different instance, goes to the other
			// branch.
			if ((System.Object) key == (System.Object) localizedString)
				return "*** \"" + key + "\" not found ***";
			else
			{
                // The text is upper-cased under the current culture, then an underscore follows
                // every character. For "abc": "ABC", then inserts at 1, 3 and 5 give "A_B_C_".
                // Position 2*i+1 allows for the i underscores already added. A null
                // localizedString with a non-null key throws here.
                System.Text.StringBuilder buf = new System.Text.StringBuilder(localizedString.ToUpper());
				for (int i = 0; i < localizedString.Length; i++)
					buf.Insert(2 * i + 1, '_');
				return buf.ToString();
			}
		}
		
		/// <summary> Convenience method to get a localized string when you don't need or can't use the
		/// Locale passing variant of the method. The IStringLocalizer implementation may
		/// use a predefined Locale, for example, provided within the constructor.
		/// </summary>
		public virtual System.String IStringLocalizer_getLocalizedString(System.String key)
		{
			// The culture-less variant only supplies the culture, so overriding the culture-taking
			// variant changes both.
			return IStringLocalizer_getLocalizedString(CoreCompat.CurrentCulture, key);
		}
		
		/// <summary> Get the localized String for a given key in a given Locale.
		/// </summary>
		public virtual System.String IStringLocalizer_getLocalizedString(System.Globalization.CultureInfo locale, System.String key)
		{
			// All single and array lookups in this class funnel through here into the protected
			// abstract lookup.
			return getLocalizedString(locale, key);
		}
		
		/// <summary> Convenience method to get a localized formatted string (i.e., a string with
		/// Date, Number (currency) etc. localized and inserted in the placeholders of the
		/// pattern obtained with the key getLocalizedString(key) when you don't need or
		/// can't use the Locale passing variant of the method. The IStringLocalizer
		/// implementation may use a predefined Locale, for example, provided within the
		/// constructor.
		/// All parameters are in String form.  Subclasses may format the result further,
		/// in particular, concatenate multi-word parameters.
		/// </summary>
		public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String[] arguments)
		{
			return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, arguments);
		}
		
		/// <summary> Get the formatted localized string (i.e., a string with
		/// Date, Number (currency) etc. localized and inserted in the placeholders of the
		/// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
		/// localized pattern follows the search algorithm for other strings.
		/// All parameters are in String form.  Subclasses may format the result further,
		/// in particular, concatenate multi-word parameters.
		/// </summary>
		public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String[] arguments)
		{
			// Every formatting overload, with or without per-parameter localization, ends here.
			// From here it reaches the abstract getFormattedLocalizedString(locale, key,
			// parameters).
			return getFormattedLocalizedString(locale, key, arguments);
		}
		
		/// <summary> Return an array of localized strings for an array of keys using getLocalizedString(String).</summary>
		public virtual System.String[] IStringLocalizer_getLocalizedStrings(System.String[] keys)
		{
			return IStringLocalizer_getLocalizedStrings(CoreCompat.CurrentCulture, keys);
		}
		
		/// <summary> Return an array of localized strings for an array of keys using getLocalizedString(Locale, String).</summary>
		public virtual System.String[] IStringLocalizer_getLocalizedStrings(System.Globalization.CultureInfo locale, System.String[] keys)
		{
			// A null keys array throws here, and an empty one yields an empty array. The result
			// keeps the order of keys, and every entry uses the same locale.
			int size = keys.Length;
			System.String[] localizedStrings = new System.String[size];
			for (int i = 0; i < size; i++)
			{
				// Each key goes through the single-key path on its own. Whatever that path does on
				// a missing key applies to each entry separately.
				localizedStrings[i] = IStringLocalizer_getLocalizedString(locale, keys[i]);
			}
			return localizedStrings;
		}
		
		/// <summary> Convenience method to get a formatted localized string (i.e., a string with
		/// Date, Number (currency) etc. localized and inserted in the placeholders of the
		/// pattern obtained with the key getLocalizedString(key) when you don't need or
		/// can't use the Locale passing variant of the method and the caller specifies which
		/// arguments needs to be localized. The IStringLocalizer implementation may use a
		/// predefined Locale, for example, provided within the constructor.
		/// All parameters are in String form.  Subclasses may format the result further,
		/// in particular, concatenate multi-word parameters.
		/// </summary>
		public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String[] parameters, bool[] parametersNeedLocalization)
		{
			return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameters, parametersNeedLocalization);
		}
		
		public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String[] parameters, bool[] parametersNeedLocalization)
		{
			// parametersNeedLocalization is indexed in step with parameters. With fewer entries an
			// IndexOutOfRangeException is thrown; extra flags are ignored. A null parameters array
			// throws here.
			System.String[] localizedParameters = new System.String[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				// A flagged parameter is treated as a key and replaced by its localized text for
				// the same locale as the pattern. Parameters {"unit.key", "42"} with flags {true,
				// false} pass on {text for "unit.key", "42"}. The caller's array is left
				// unchanged.
				if (parametersNeedLocalization[i])
					localizedParameters[i] = IStringLocalizer_getLocalizedString(locale, parameters[i]);
				else
					localizedParameters[i] = parameters[i];
			}
			// This goes through the virtual array overload rather than straight to the abstract
			// method. An override of that overload therefore also sees the localized parameters.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, localizedParameters);
		}
		
		/// <summary> Convenience method to get a formatted localized string (i.e., a string with
		/// Date, Number (currency) etc. localized and inserted in the placeholders of the
		/// pattern obtained with the key getLocalizedString(key) when you don't need or
		/// can't use the Locale passing variant of the method. The IStringLocalizer
		/// implementation may use a predefined Locale, for example, provided within the
		/// constructor. The parameter is in String form. Subclasses may format the result
		/// further, in particular, concatenate multi-word parameters.
		/// </summary>
		public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameter)
		{
			return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameter);
		}
		
		/// <summary> Get the formatted localized string (i.e., a string with
		/// Date, Number (currency) etc. localized and inserted in the placeholders of the
		/// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
		/// localized pattern follows the search algorithm for other strings. The
		/// parameter is in String form. Subclasses may format the result further, in particular,
		/// concatenate multi-word parameters.
		/// </summary>
		public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameter)
		{
			// The single parameter is wrapped in a one-element array, so it fills placeholder {0}.
			// A null parameter gives an array holding null, not a null array.
			return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[]{parameter});
		}

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method and the caller specifies which
        /// arguments needs to be localized. The IStringLocalizer implementation may use a
        /// predefined Locale, for example, provided within the constructor.
        /// The parameter is in String form. Subclasses may format the result further, in
        /// particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameter, bool parameterNeedsLocalization)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameter, parameterNeedsLocalization);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameter is in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameter, bool parameterNeedsLocalization)
        {
            // Value and flag arrays are built with the same length, which keeps the indexing rule
            // of the array overload satisfied.
            return IStringLocalizer_getFormattedLocalizedString(locale, key,
                new System.String[] { parameter }, new bool[] { parameterNeedsLocalization });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method. The IStringLocalizer
        /// implementation may use a predefined Locale, for example, provided within the
        /// constructor. The parameters are in String form. Subclasses may format the result
        /// further, in particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo)
        {
            // Array position follows parameter order: parameterOne goes to index 0 and
            // parameterTwo to index 1.
            return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[] { parameterOne, parameterTwo });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method and the caller specifies which
        /// arguments needs to be localized. The IStringLocalizer implementation may use
        /// a predefined Locale, for example, provided within the constructor.
        /// The parameters are in String form. Subclasses may format the result further, in
        /// particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, bool parameterOneNeedsLocalization, System.String parameterTwo, bool parameterTwoNeedsLocalization)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterOneNeedsLocalization, parameterTwo, parameterTwoNeedsLocalization);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, bool parameterOneNeedsLocalization, System.String parameterTwo, bool parameterTwoNeedsLocalization)
        {
            // Values and flags stay paired by position; each flag applies only to the value at the
            // same index.
            return IStringLocalizer_getFormattedLocalizedString(locale, key,
                new System.String[] { parameterOne, parameterTwo }, new bool[] { parameterOneNeedsLocalization, parameterTwoNeedsLocalization });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method. The IStringLocalizer
        /// implementation may use a predefined Locale, for example, provided within the
        /// constructor. The parameters are in String form. Subclasses may format the result
        /// further, in particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree)
        {
            return IStringLocalizer_getFormattedLocalizedString(locale, key,
                new System.String[] { parameterOne, parameterTwo, parameterThree });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method and the caller specifies which
        /// arguments needs to be localized. The IStringLocalizer implementation may use a
        /// predefined Locale, for example, provided within the constructor.
        /// The parameters are in String form. Subclasses may format the result further, in
        /// particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, bool parameterOneNeedsLocalization, System.String parameterTwo, bool parameterTwoNeedsLocalization, System.String parameterThree, bool parameterThreeNeedsLocalization)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterOneNeedsLocalization, parameterTwo, parameterTwoNeedsLocalization, parameterThree, parameterThreeNeedsLocalization);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, bool parameterOneNeedsLocalization, System.String parameterTwo, bool parameterTwoNeedsLocalization, System.String parameterThree, bool parameterThreeNeedsLocalization)
        {
            return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[] { parameterOne, parameterTwo, parameterThree }, new bool[] { parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method. The IStringLocalizer
        /// implementation may use a predefined Locale, for example, provided within the
        /// constructor. The parameters are in String form. Subclasses may format the
        /// result further, in particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour)
        {
            return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[] { parameterOne, parameterTwo, parameterThree, parameterFour });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method and the caller specifies which
        /// arguments needs to be localized. The IStringLocalizer implementation may use
        /// a predefined Locale, for example, provided within the constructor.
        /// The parameters are in String form. Subclasses may format the result further, in
        /// particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, bool parameterOneNeedsLocalization, System.String parameterTwo, bool parameterTwoNeedsLocalization, System.String parameterThree, bool parameterThreeNeedsLocalization, System.String parameterFour, bool parameterFourNeedsLocalization)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterOneNeedsLocalization, parameterTwo, parameterTwoNeedsLocalization, parameterThree, parameterThreeNeedsLocalization, parameterFour, parameterFourNeedsLocalization);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, bool parameterOneNeedsLocalization, System.String parameterTwo, bool parameterTwoNeedsLocalization, System.String parameterThree, bool parameterThreeNeedsLocalization, System.String parameterFour, bool parameterFourNeedsLocalization)
        {
            return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[] { parameterOne, parameterTwo, parameterThree, parameterFour }, new bool[] { parameterOneNeedsLocalization, parameterTwoNeedsLocalization, parameterThreeNeedsLocalization, parameterFourNeedsLocalization });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method. The IStringLocalizer
        /// implementation may use a predefined Locale, for example, provided within the
        /// constructor. The parameters are in String form. Subclasses may format the result
        /// further, in particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour, System.String parameterFive)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour, System.String parameterFive)
        {
            // Flag variants stop at four parameters. To localize some of five or more, call the
            // array overload with a flags array.
            return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[] { parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method. The IStringLocalizer
        /// implementation may use a predefined Locale, for example, provided within the
        /// constructor. The parameters are in String form. Subclasses may format the result
        /// further, in particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour, System.String parameterFive, System.String parameterSix)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour, System.String parameterFive, System.String parameterSix)
        {
            return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[] { parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix });
        }

        /// <summary> Convenience method to get a formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with the key getLocalizedString(key) when you don't need or
        /// can't use the Locale passing variant of the method. The IStringLocalizer
        /// implementation may use a predefined Locale, for example, provided within the
        /// constructor. The parameters are in String form. Subclasses may format the result
        /// further, in particular, concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour, System.String parameterFive, System.String parameterSix, System.String parameterSeven)
        {
            return IStringLocalizer_getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix, parameterSeven);
        }

        /// <summary> Get the formatted localized string (i.e., a string with
        /// Date, Number (currency) etc. localized and inserted in the placeholders of the
        /// pattern obtained with getLocalizedString(key) for that Locale. Search for formatted
        /// localized pattern follows the search algorithm for other strings. The
        /// parameters are in String form. Subclasses may format the result further, in particular,
        /// concatenate multi-word parameters.
        /// </summary>
        public virtual System.String IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree, System.String parameterFour, System.String parameterFive, System.String parameterSix, System.String parameterSeven)
        {
            // Seven is the largest fixed count; more parameters need the array overload.
            return IStringLocalizer_getFormattedLocalizedString(locale, key, new System.String[] { parameterOne, parameterTwo, parameterThree, parameterFour, parameterFive, parameterSix, parameterSeven });
        }

        /// <summary>
        /// These unprefixed overloads route through the IStringLocalizer_ variants, so overriding
        /// those changes these too. A string[] second argument binds to the abstract array method
        /// instead.
        /// </summary>
        public virtual System.String getFormattedLocalizedString(System.String key, System.String parameter)
        {
            return getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameter);
        }
        public virtual System.String getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameter)
        {
            // This routes into the IStringLocalizer_ chain, which wraps the parameter and ends in
            // the abstract array method. Calling getFormattedLocalizedString(locale, key,
            // parameter) here would call this same method again without end.
            return IStringLocalizer_getFormattedLocalizedString(locale, key, parameter);
        }
        public virtual System.String getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo)
        {
            return getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo);
        }
        public virtual System.String getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo)
        {
            // This uses the same routing as the one-parameter version; calling the unprefixed
            // four-argument overload here would call this method again.
            return IStringLocalizer_getFormattedLocalizedString(locale, key, parameterOne, parameterTwo);
        }
        public virtual System.String getFormattedLocalizedString(System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree)
        {
            return getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameterOne, parameterTwo, parameterThree);
        }
        public virtual System.String getFormattedLocalizedString(System.Globalization.CultureInfo locale, System.String key, System.String parameterOne, System.String parameterTwo, System.String parameterThree)
        {
            return IStringLocalizer_getFormattedLocalizedString(locale, key, parameterOne, parameterTwo, parameterThree);
        }
    }
}

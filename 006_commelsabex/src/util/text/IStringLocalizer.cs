namespace com.melsabex.util.text
{
	
	/// <summary> Interface for objects that return text based upon a key.  The text
	/// returned will be localized.
	/// 
	/// All Agent applications should use a <tt>IStringLocalizer</tt> to generate
	/// localized messages and user interface components.  It is envisioned that
	/// more than one association between key and localized text will exist,
	/// thus objects implementing <tt>IStringLocalizer</tt> will be backed by
	/// different data sources.
	/// </summary>
	public interface IStringLocalizer
	{
		
		/// <summary> Answers the localized version of the specified key
		/// based upon the locale of the system.
		/// 
		/// </summary>
		/// <param name="key">  The given key to find.
		/// </param>
		/// <returns> The localized text based upon the key.
		/// </returns>
		string IStringLocalizer_getLocalizedString(string key);



		
		/// <summary> Answers the localized version of the specified key
		/// based upon the passed in locale.
		/// </summary>
		/// <param name="key">  The given key to find.
		/// </param>
		/// <returns> The localized text based upon the key.
		/// </returns>
		string IStringLocalizer_getLocalizedString(System.Globalization.CultureInfo locale, string key);

		
		
		/// <summary> Finds the values for the corresponding
		/// given keys using the system's current locale.
		/// 
		/// </summary>
		/// <param name="keys">The keys to be localized.</param>
		/// <returns> An array of the localized text corresponding to the
		/// given keys.
		/// </returns>
		string[] IStringLocalizer_getLocalizedStrings(string[] keys);



		
		/// <summary> Finds the values for the corresponding
		/// given keys using the passed in locale.
		/// 
		/// </summary>
		/// <param name="keys">The keys to be localized.</param>
		/// <returns> An array of the localized text corresponding to the
		/// given keys.
		/// </returns>
		string[] IStringLocalizer_getLocalizedStrings(System.Globalization.CultureInfo locale, string[] keys);
		
		
		
		
		/// <summary> Provides a mechanism for creating a Localized String from a prototype
		/// with variable parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the values for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameters">A list of Strings that contain the name(s) of the property/properties 
		/// to substitute into the prototype.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given property/properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string[] parameters);


		
		/// <summary> Provides a mechanism for creating a Localized String from a prototype
		/// with variable parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the values for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">  The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameters"> A list of Strings that contain the name(s) of the property/properties 
		/// to substitute into the prototype.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given property/properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string[] parameters);
		
		
		
		
		/// <summary> Provides a mechanism for creating a Localized String from a prototype
		/// with variable parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the values for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameters">A list of Strings that contain the name(s) either already localized
		/// or to be localized to substitute in the prototype.
		/// </param>
		/// <param name="parametersNeedLocalization">A list of booleans corresponding to whether or not the 
		/// parameters with a matching index need localization.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given property/properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string[] parameters, bool[] parametersNeedLocalization);
		
		
		
		
		/// <summary> Provides a mechanism for creating a Localized String from a prototype
		/// with variable parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameter passed in
		/// provides the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">  The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameters">A list of Strings that contain the name(s) either already localized
		/// or to be localized to substitute in the prototype.
		/// </param>
		/// <param name="parametersNeedLocalization">A list of booleans corresponding to whether or not the 
		/// parameters with a matching index need localization.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given property/properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string[] parameters, bool[] parametersNeedLocalization);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with a parameter using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameter passed in
		/// provides the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameter">The String to substitute in the prototype..
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitution based upon the given property.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameter);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with a parameter using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameter passed in
		/// provides the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameter">The String to substitute in the prototype.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitution based upon the given property.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameter);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with a parameter using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameter passed in
		/// provides the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameter">The String to substitute in the prototype..
		/// </param>
		/// <param name="parameterNeedsLocalization">A boolean value to determine if the 
		/// parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitution based upon the given property.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameter, bool parameterNeedsLocalization);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with a parameter using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameter passed in
		/// provides the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameter">The String to substitute in the prototype.
		/// </param>
		/// <param name="parameterNeedsLocalization">A boolean value to determine if the 
		/// parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitution based upon the given property.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameter, bool parameterNeedsLocalization);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with two parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with two parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with two parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterOneNeedsLocalization">A boolean value to determine if the 
		/// first parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterTwoNeedsLocalization">A boolean value to determine if the
		/// second parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization);


		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with two parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterOneNeedsLocalization">A boolean value to determine if the 
		/// first parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterTwoNeedsLocalization">A boolean value to determine if the
		/// second parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with three parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with three parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with three parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterOneNeedsLocalization">A boolean value to determine if the 
		/// first parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterTwoNeedsLocalization">A boolean value to determine if the
		/// second parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterThreeNeedsLocalization">A boolean value to determine if the
		/// third parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with three parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterOneNeedsLocalization">A boolean value to determine if the 
		/// first parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterTwoNeedsLocalization">A boolean value to determine if the
		/// second parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterThreeNeedsLocalization">A boolean value to determine if the
		/// third parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with four parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with four parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with four parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterOneNeedsLocalization">A boolean value to determine if the 
		/// first parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterTwoNeedsLocalization">A boolean value to determine if the
		/// second parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterThreeNeedsLocalization">A boolean value to determine if the
		/// third parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFourNeedsLocalization">A boolean value to determine if the
		/// fourth parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization, string parameterFour, bool parameterFourNeedsLocalization);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with four parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterOneNeedsLocalization">A boolean value to determine if the 
		/// first parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterTwoNeedsLocalization">A boolean value to determine if the
		/// second parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterThreeNeedsLocalization">A boolean value to determine if the
		/// third parameterized String is localized or unlocalized.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFourNeedsLocalization">A boolean value to determine if the
		/// fourth parameterized String is localized or unlocalized.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, bool parameterOneNeedsLocalization, string parameterTwo, bool parameterTwoNeedsLocalization, string parameterThree, bool parameterThreeNeedsLocalization, string parameterFour, bool parameterFourNeedsLocalization);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with five parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFive">The fifth String to substitute into the prototype placeholder {4}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with five parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFive">The fifth String to substitute into the prototype placeholder {4}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with six parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFive">The fifth String to substitute into the prototype placeholder {4}.
		/// </param>
		/// <param name="parameterSix">The sixth String to substitute into the prototype placeholder {5}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with six parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFive">The fifth String to substitute into the prototype placeholder {4}.
		/// </param>
		/// <param name="parameterSix">The sixth String to substitute into the prototype placeholder {5}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix);
		
		
		
		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with seven parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFive">The fifth String to substitute into the prototype placeholder {4}.
		/// </param>
		/// <param name="parameterSix">The sixth String to substitute into the prototype placeholder {5}.
		/// </param>
		/// <param name="parameterSeven">The seventh String to substitute into the prototype placeholder {6}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix, string parameterSeven);



		
		/// <summary> Convenience method.  Provides a mechanism for creating a Localized String from a prototype
		/// with seven parameters using the <tt>MessageFormat</tt> logic.
		/// The key provides the method with the prototype to use; the parameters passed in
		/// provide the value for the "parameterized" portion of the prototype.
		/// 
		/// </summary>
		/// <param name="locale">  The locale used to find the correct prototypical string.
		/// </param>
		/// <param name="key">The key to look up the prototype for this localized String.
		/// </param>
		/// <param name="parameterOne">The first String to substitute into the prototype placeholder {0}.
		/// </param>
		/// <param name="parameterTwo">The second String to substitute into the prototype placeholder {1}.
		/// </param>
		/// <param name="parameterThree">The third String to substitute into the prototype placeholder {2}.
		/// </param>
		/// <param name="parameterFour">The fourth String to substitute into the prototype placeholder {3}.
		/// </param>
		/// <param name="parameterFive">The fifth String to substitute into the prototype placeholder {4}.
		/// </param>
		/// <param name="parameterSix">The sixth String to substitute into the prototype placeholder {5}.
		/// </param>
		/// <param name="parameterSeven">The seventh String to substitute into the prototype placeholder {6}.
		/// </param>
		/// <returns> This method returns a String that is the localized version of the prototype;
		/// parameterized with the substitutions based upon the given properties.
		/// </returns>
		string IStringLocalizer_getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string parameterOne, string parameterTwo, string parameterThree, string parameterFour, string parameterFive, string parameterSix, string parameterSeven);
	}
}

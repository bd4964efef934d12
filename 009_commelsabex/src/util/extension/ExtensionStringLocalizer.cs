/*
 * Looks up localized strings in an extension-specific localizer first and, when that yields
 * nothing, asks an optional fallback localizer, returning the key itself if neither has it. Plain
 * and formatted lookups both follow this order, and the overloads without a culture use the
 * current culture.
 */
namespace com.melsabex.util.@extension
{

	using com.melsabex.dotnetglue;
	using com.melsabex.wilyassert;
	using StringLocalizer = com.melsabex.util.text.AStringLocalizer;
	using MultipleResourceBundleStringLocalizer = com.melsabex.util.text.MultipleResourceBundleStringLocalizer;
	using System;
	using System.Globalization;

	/// <summary>
	/// Implements a StringLocalizer that is being used within Extensions. The first
	/// StringLocalizer is getting checked for the key and, if it isn't containing
	/// this key, the next key is called.
	/// </summary>
	public sealed class ExtensionStringLocalizer : StringLocalizer
	{
		private MultipleResourceBundleStringLocalizer fExtensionLocalizer;
		private com.melsabex.util.text.IStringLocalizer fFallbackLocalizer;

		public ExtensionStringLocalizer(MultipleResourceBundleStringLocalizer extensionLocalizer, com.melsabex.util.text.IStringLocalizer fallbackLocalizer)
		{
			// The extension localizer is required; the fallback may be null.
			Assertion.melsabexAssert(extensionLocalizer != null);
			this.fExtensionLocalizer = extensionLocalizer;
			this.fFallbackLocalizer = fallbackLocalizer;
		}

		public override string getLocalizedString(string key)
		{
			return getLocalizedString(CoreCompat.CurrentCulture, key);
		}

		protected internal override string getLocalizedString(CultureInfo locale, string key)
		{
			string result = fExtensionLocalizer.IStringLocalizer_getLocalizedString(locale, key);

			// The inner localizer signals a missing key by returning the key itself, so a
			// translation that is identical to its key is also treated as missing and passed on.
			if (!key.Equals(result))
			{
				return result;
			}

			if (fFallbackLocalizer != null)
			{
				return fFallbackLocalizer.IStringLocalizer_getLocalizedString(locale, key);
			}

			// With no fallback, the key itself is the result.
			return key;
		}

		public override string getFormattedLocalizedString(string key, string[] parameters)
		{
			return getFormattedLocalizedString(CoreCompat.CurrentCulture, key, parameters);
		}

		public override string getFormattedLocalizedString(CultureInfo locale, string key, string[] parameters)
		{
			// The same test compares the formatted result against the raw key, so a formatted
			// result equal to the key goes to the fallback.
			string result = fExtensionLocalizer.IStringLocalizer_getFormattedLocalizedString(locale, key, parameters);

			if (!key.Equals(result))
			{
				return result;
			}

			if (fFallbackLocalizer != null)
			{
				return fFallbackLocalizer.IStringLocalizer_getFormattedLocalizedString(locale, key, parameters);
			}

			return key;
		}
	}

}

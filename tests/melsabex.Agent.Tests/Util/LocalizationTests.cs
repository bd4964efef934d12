/*
 * A stub localizer that knows one key is placed behind a resource-bundle localizer with no
 * bundles, inside an ExtensionStringLocalizer. Messages are rendered against that localizer and
 * against the default handle's localizer. A TestException is then rendered with a null localizer.
 */
using com.melsabex.util.extension;
using com.melsabex.util.text;
using com.melsabex.util.validate;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// What a message shows when its key is in no bundle: the localizers give the key back,
	/// an extension's localizer then asks the fallback, and a localizable exception shows its
	/// internal message when the user message comes out empty.
	/// </summary>
	public class LocalizationTests
	{
		/// <summary>
		/// Only Known_Key has text, and any other key comes back unchanged; the overloads without a
		/// locale pass null.
		/// </summary>
		private sealed class OneKeyLocalizer : AStringLocalizer
		{
			public override string getLocalizedString(string key)
			{
				return getLocalizedString(null, key);
			}

			protected override string getLocalizedString(System.Globalization.CultureInfo locale, string key)
			{
				return "Known_Key".Equals(key) ? "Known text {0}" : key;
			}

			public override string getFormattedLocalizedString(string key, string[] parameters)
			{
				return getFormattedLocalizedString(null, key, parameters);
			}

			public override string getFormattedLocalizedString(System.Globalization.CultureInfo locale, string key, string[] parameters)
			{
				// Substitutes the parameters into the text looked up for the key, so "Known text
				// {0}" with "x" gives "Known text x".
				return string.Format(getLocalizedString(locale, key), parameters);
			}
		}

		/// <summary>
		/// A concrete subclass, so the test can build an exception from an internal message and a
		/// user message.
		/// </summary>
		private sealed class TestException : ALocalizableException
		{
			public TestException(string internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage)
			{
			}
		}

		[Fact]
		public void AbsentKeyFallsBackToTheKeyThenToTheFallbackLocalizer()
		{
			IStringLocalizer noBundles = StringLocalizerHandle.getStringLocalizer();
			Assert.Equal("Missing_Key", new SimpleLocalizableMessage("Missing_Key").ILocalizableMessage_getLocalizedMessage(noBundles));

			// With an empty bundle list the first localizer finds nothing, so Known_Key is
			// answered by OneKeyLocalizer.
			IStringLocalizer extension = new ExtensionStringLocalizer(new MultipleResourceBundleStringLocalizer(null, null, new string[0], false), new OneKeyLocalizer());
			Assert.Equal("Known text x", new FormattedLocalizableMessage("Known_Key", new string[] { "x" }).ILocalizableMessage_getLocalizedMessage(extension));
			Assert.Equal("Other_Key", new SimpleLocalizableMessage("Other_Key").ILocalizableMessage_getLocalizedMessage(extension));

			// An empty user message makes getMessage return "internal"; a missing key still yields
			// the key, which isn't empty.
			Assert.Equal("internal", new TestException("internal", new LocalizedMessage("")).getMessage(null));
			Assert.Equal("Missing_Key", new TestException("internal", new SimpleLocalizableMessage("Missing_Key")).getMessage(null));
		}
	}
}

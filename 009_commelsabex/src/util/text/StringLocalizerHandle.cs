namespace com.melsabex.util.text
{
	/// <summary>
	/// Holds the process-wide string localizer that messages are localized with when no other
	/// localizer is at hand (as for the text of localizable exceptions). It has no bundles of
	/// its own: a key it can't find comes back as the key itself.
	/// </summary>
	public sealed class StringLocalizerHandle
	{
		private static readonly object sLock = new object();
		private static IStringLocalizer sStringLocalizer;

		private StringLocalizerHandle()
		{
		}

		public static IStringLocalizer getStringLocalizer()
		{
			lock (sLock)
			{
				if (sStringLocalizer == null)
				{
					sStringLocalizer = new MultipleResourceBundleStringLocalizer(null, null, new string[0], false);
				}
				return sStringLocalizer;
			}
		}
	}
}

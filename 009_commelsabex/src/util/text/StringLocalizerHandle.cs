namespace com.melsabex.util.text
{
	/// <summary>
	/// Holds the process-wide string localizer that messages are localized with when no other
	/// localizer is at hand (as for the text of localizable exceptions, and the probe builder's
	/// messages). It reads the bundles of <see cref="kStringBundles"/>, embedded in
	/// melsabex.Agent; a key none of them holds comes back as the key itself.
	/// </summary>
	public sealed class StringLocalizerHandle
	{
		/// <summary>The agent's messages, the common texts and error messages of the util
		/// layer, the probe builder's (diagnos) messages, and the metric name errors.</summary>
		public static readonly string[] kStringBundles = new string[]{"com.melsabex.introscope.agent.properties.AgentStrings", "com.melsabex.properties.CoreCommonStrings", "com.melsabex.properties.CoreErrorMessages", "com.melsabex.diagnos.properties.DiagnosStrings", "com.melsabex.introscope.properties.IntroscopeErrorMessages"};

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
					sStringLocalizer = new MultipleResourceBundleStringLocalizer(null, com.melsabex.dotnetglue.java.lang.ClassGlue.getClassLoader(typeof(StringLocalizerHandle)), kStringBundles, false);
				}
				return sStringLocalizer;
			}
		}
	}
}

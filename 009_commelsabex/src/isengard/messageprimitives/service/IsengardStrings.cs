using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.isengard.messageprimitives.service
{
	/// <summary>
	/// The string bundle of the isengard layer, created once for the first feedback channel
	/// asking for it.
	/// </summary>
	public sealed class IsengardStrings
	{
		/// <summary>Name of the resource bundle holding the isengard strings.</summary>
		public const string kBundleName = "com.melsabex.isengard.IsengardStrings";

		private static IsengardStrings sInstance;

		private IStringLocalizer fStringLocalizer;

		private IsengardStrings(IModuleFeedbackChannel feedback)
		{
			fStringLocalizer = new MultipleResourceBundleStringLocalizer(feedback, ClassGlue.getClassLoader(typeof(IsengardStrings)), new string[] { kBundleName });
		}

		public static IsengardStrings getInstance(IModuleFeedbackChannel feedback)
		{
			lock (typeof(IsengardStrings))
			{
				if (sInstance == null)
				{
					sInstance = new IsengardStrings(feedback);
				}
				return sInstance;
			}
		}

		public IStringLocalizer getStringLocalizer()
		{
			return fStringLocalizer;
		}
	}
}

using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.version
{
	/// <summary>
	/// The release and build of a product, and the banner that names them at start-up.
	/// </summary>
	public interface IVersion
	{
		System.String IVersion_getReleaseString();

		System.String IVersion_getBuildNumberString();

		/// <summary>The release and build joined through the given localizer's format.</summary>
		System.String IVersion_getReleaseAndBuildString(IStringLocalizer localizer);

		/// <summary>Writes the product name with its release and build to the feedback channel.</summary>
		void IVersion_writeProductVersionBanner(IStringLocalizer localizer, IModuleFeedbackChannel feedback, System.String productName);
	}
}

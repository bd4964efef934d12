using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.feedback
{
	/// <summary>
	/// The feedback channel of a whole application: the one whose logging configuration can be
	/// set from properties.
	/// </summary>
	public interface IApplicationFeedbackChannel : IModuleFeedbackChannel
	{
		/// <summary>Configures logging from the logging properties among the given ones.</summary>
		void setConfiguration(PropertiesGlue properties);

		/// <returns>true when the properties hold logging configuration</returns>
		bool containsLoggingConfiguration(PropertiesGlue properties);

		/// <summary>Makes verbose messages show from now on.</summary>
		void setRootVerbose();
	}
}

using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.feedback.backend
{
	/// <summary>
	/// The logging library under the feedback channels. Loggers are handed out as plain
	/// objects and passed back; levels are SeverityLevels.
	/// </summary>
	public interface IFeedbackBackend
	{
		/// <returns>the logger of the given dotted name (the parent of "a.b" is "a")</returns>
		object getLoggerByName(string name);

		string getName(object logger);

		/// <returns>the level set on the logger itself, or null when it has none</returns>
		SeverityLevel getLevel(object logger);

		/// <returns>the level in force for the logger: its own, else its nearest parent's</returns>
		SeverityLevel getEffectiveLevel(object logger);

		void setLevel(object logger, SeverityLevel level);

		bool isEnabledFor(object logger, SeverityLevel level);

		bool isRootEnabledFor(SeverityLevel level);

		void setRootLevel(SeverityLevel level);

		void log(object logger, SeverityLevel level, string message, Exception t);

		/// <summary>
		/// Sets where messages go before any configuration is read: "DefaultSystemOut" or
		/// "DefaultSystemError".
		/// </summary>
		void setGlobalDefaults(string defaultOutputTarget);

		/// <summary>Replaces the logging configuration by the one in the properties.</summary>
		void setGlobalConfiguration(PropertiesGlue properties);

		/// <summary>Replaces the logging configuration by the one in the properties, if they hold one.</summary>
		void configureFromProperties(PropertiesGlue properties);

		/// <returns>true when the properties hold logging configuration</returns>
		bool containsLoggingConfiguration(PropertiesGlue properties);
	}
}

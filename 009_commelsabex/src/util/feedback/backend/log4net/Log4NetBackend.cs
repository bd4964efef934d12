/*
 * Maps the feedback backend calls onto log4net loggers of one repository, shared through a single
 * instance, converting each SeverityLevel with toLevel and each log4net level back with
 * toSeverity. setGlobalDefaults installs a console appender only while the repository is still
 * unconfigured. configureFromProperties replaces the whole configuration under the repository
 * lock, preferring an XML file that exists, else building loggers and appenders from the prefixed
 * keys. Within one configuration run an appender named by several loggers is created once and
 * shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.melsabex.dotnetglue.java.util;
using global::log4net;
using global::log4net.Appender;
using global::log4net.Config;
using global::log4net.Core;
using global::log4net.Layout;
using global::log4net.Repository.Hierarchy;

namespace com.melsabex.util.feedback.backend.log4net
{
	/// <summary>
	/// The feedback backend on log4net. The loggers live in the log4net repository of this
	/// assembly. The configuration comes from the properties: a log4net XML file named by
	/// <code>introscope.agent.log.config.path</code>, else the log4j-style keys of the profile
	/// (<code>log4j.logger.NAME=LEVEL, appender, ...</code>, <code>log4j.appender.NAME=class</code>
	/// with its File, Append, MaxFileSize, MaxBackupIndex, Target and layout.ConversionPattern),
	/// where a class naming a file appender writes a rolling file and any other the console.
	/// </summary>
	public sealed class Log4NetBackend : IFeedbackBackend
	{
		/// <summary>
		/// Public key; when it names no existing file, configuration falls back to the prefixed
		/// keys.
		/// </summary>
		public const string kLogConfigPathKey = "introscope.agent.log.config.path";
		private const string kLog4jPrefix = "log4j.";
		private const string kRootLoggerKey = "log4j.rootLogger";
		private const string kRootCategoryKey = "log4j.rootCategory";
		private const string kLoggerPrefix = "log4j.logger.";
		private const string kCategoryPrefix = "log4j.category.";
		private const string kAdditivityPrefix = "log4j.additivity.";
		private const string kAppenderPrefix = "log4j.appender.";
		/// <summary>
		/// Date, level in brackets, logger name, message and a newline; used for the defaults and
		/// for any appender without its own ConversionPattern.
		/// </summary>
		private const string kDefaultPattern = "%d [%p] [%c] %m%n";

		/// <summary>
		/// VERBOSE lies between INFO and DEBUG here, unlike log4net's own VERBOSE (below
		/// TRACE); it replaces that one in this repository.
		/// </summary>
		private static readonly Level kVerbose = new Level(35000, "VERBOSE");

		/// <summary>
		/// Created once when the type is initialized; its constructor registers VERBOSE in the
		/// repository before any logger is handed out.
		/// </summary>
		private static readonly Log4NetBackend sInstance = new Log4NetBackend();

		private readonly Hierarchy fHierarchy;

		private Log4NetBackend()
		{
			fHierarchy = (Hierarchy) LogManager.GetRepository(typeof(Log4NetBackend).Assembly);
			fHierarchy.LevelMap.Add(kVerbose);
		}

		public static IFeedbackBackend getLog4NetBackend()
		{
			return sInstance;
		}

		public object getLoggerByName(string name)
		{
			return fHierarchy.GetLogger(name);
		}

		public string getName(object logger)
		{
			return ((Logger) logger).Name;
		}

		public SeverityLevel getLevel(object logger)
		{
			Level level = ((Logger) logger).Level;
			// A logger with no level of its own gives null, so a caller can tell an inherited
			// level from a set one.
			return level == null ? null : toSeverity(level);
		}

		public SeverityLevel getEffectiveLevel(object logger)
		{
			// EffectiveLevel walks up to the nearest parent with a level; toSeverity rounds an
			// unknown level down to the nearest known one.
			return toSeverity(((Logger) logger).EffectiveLevel);
		}

		public void setLevel(object logger, SeverityLevel level)
		{
			((Logger) logger).Level = toLevel(level);
		}

		public bool isEnabledFor(object logger, SeverityLevel level)
		{
			// A SeverityLevel that toLevel does not know becomes Level.All, which is enabled on
			// every logger.
			return ((Logger) logger).IsEnabledFor(toLevel(level));
		}

		public bool isRootEnabledFor(SeverityLevel level)
		{
			return fHierarchy.Root.IsEnabledFor(toLevel(level));
		}

		public void setRootLevel(SeverityLevel level)
		{
			fHierarchy.Root.Level = toLevel(level);
		}

		/// <summary>
		/// This type is passed as the stack boundary, so log4net's caller location points at the
		/// code that called this backend.
		/// </summary>
		public void log(object logger, SeverityLevel level, string message, Exception t)
		{
			((Logger) logger).Log(typeof(Log4NetBackend), toLevel(level), message, t);
		}

		/// <summary>Until configured, messages of INFO and above go to the default console stream.</summary>
		public void setGlobalDefaults(string defaultOutputTarget)
		{
			// The same lock as configureFromProperties, so defaults and a real configuration never
			// interleave.
			lock (fHierarchy)
			{
				// Configuration from XML or from the prefixed keys marks the repository
				// configured, after which defaults would only pile a second console appender onto
				// it.
				if (fHierarchy.Configured)
				{
					return;
				}
				ConsoleAppender console = new ConsoleAppender();
				// Only the exact kDefaultToSystemOut value selects standard output; anything else,
				// null included, selects standard error.
				console.Target = AApplicationFeedbackChannel.kDefaultToSystemOut.Equals(defaultOutputTarget) ? ConsoleAppender.ConsoleOut : ConsoleAppender.ConsoleError;
				console.Layout = newLayout(kDefaultPattern);
				console.ActivateOptions();
				// With the root at INFO, VERBOSE, DEBUG and TRACE messages stay hidden until a
				// configuration lowers it.
				fHierarchy.Root.Level = Level.Info;
				BasicConfigurator.Configure(fHierarchy, console);
			}
		}

		public void setGlobalConfiguration(PropertiesGlue properties)
		{
			// When the properties hold neither a config file nor prefixed keys, the current
			// configuration is kept rather than reset.
			configureFromProperties(properties);
		}

		public void configureFromProperties(PropertiesGlue properties)
		{
			lock (fHierarchy)
			{
				string configPath = trimmed(properties.getProperty(kLogConfigPathKey));
				// A path that is set but names no file falls through to the prefixed keys; if
				// there are none, nothing changes.
				if (configPath != null && File.Exists(configPath))
				{
					fHierarchy.ResetConfiguration();
					// The reset may drop the custom level, so VERBOSE is added again before the
					// XML is read and can name it.
					fHierarchy.LevelMap.Add(kVerbose);
					XmlConfigurator.Configure(fHierarchy, new FileInfo(configPath));
					return;
				}
				if (containsLog4jConfiguration(properties))
				{
					configureFromLog4jProperties(properties);
				}
			}
		}

		public bool containsLoggingConfiguration(PropertiesGlue properties)
		{
			// A path counts even when its file is missing, so true here does not promise that
			// configureFromProperties will change anything.
			return trimmed(properties.getProperty(kLogConfigPathKey)) != null || containsLog4jConfiguration(properties);
		}

		private static bool containsLog4jConfiguration(PropertiesGlue properties)
		{
			EnumerationGlue names = properties.propertyNames();
			while (names.hasMoreElements())
			{
				// Any prefixed key counts, even one that configureFromLog4jProperties ignores, and
				// that is enough to reset the configuration.
				if (((string) names.nextElement()).StartsWith(kLog4jPrefix))
				{
					return true;
				}
			}
			return false;
		}

		private void configureFromLog4jProperties(PropertiesGlue properties)
		{
			fHierarchy.ResetConfiguration();
			fHierarchy.LevelMap.Add(kVerbose);
			// Appenders created in this run, keyed by name; a null entry records a name whose
			// class is missing, so it is not looked up twice.
			Dictionary<string, IAppender> appenders = new Dictionary<string, IAppender>();
			string rootValue = properties.getProperty(kRootLoggerKey);
			// rootLogger wins when both root keys are present.
			if (rootValue == null)
			{
				rootValue = properties.getProperty(kRootCategoryKey);
			}
			if (rootValue != null)
			{
				// Each later key touches only its own logger, so the order in which properties
				// enumerate does not matter.
				configureLogger(fHierarchy.Root, rootValue, properties, appenders);
			}
			EnumerationGlue names = properties.propertyNames();
			while (names.hasMoreElements())
			{
				string key = (string) names.nextElement();
				string loggerName = null;
				if (key.StartsWith(kLoggerPrefix))
				{
					loggerName = key.Substring(kLoggerPrefix.Length);
				}
				else if (key.StartsWith(kCategoryPrefix))
				{
					loggerName = key.Substring(kCategoryPrefix.Length);
				}
				else if (key.StartsWith(kAdditivityPrefix))
				{
					Logger additivityLogger = (Logger) fHierarchy.GetLogger(key.Substring(kAdditivityPrefix.Length));
					// Only "false", in any case, turns additivity off; any other value leaves it
					// on.
					additivityLogger.Additivity = !"false".Equals(trimmed(properties.getProperty(key)), StringComparison.OrdinalIgnoreCase);
				}
				if (loggerName != null)
				{
					configureLogger((Logger) fHierarchy.GetLogger(loggerName), properties.getProperty(key), properties, appenders);
				}
			}
			// Marking the repository configured keeps later setGlobalDefaults calls from adding a
			// console appender.
			fHierarchy.Configured = true;
			fHierarchy.RaiseConfigurationChanged(EventArgs.Empty);
		}

		/// <summary>Applies "LEVEL, appender, ..." to the logger; an empty level leaves it unset.</summary>
		private void configureLogger(Logger logger, string value, PropertiesGlue properties, Dictionary<string, IAppender> appenders)
		{
			// For example, "DEBUG, file, console" gives the level DEBUG and the appenders file and
			// console; ", console" leaves the level unset, so the logger inherits it.
			string[] parts = value.Split(',');
			string levelName = parts[0].Trim();
			if (levelName.Length > 0)
			{
				// An unknown level name is ignored and the logger keeps no level after the reset.
				SeverityLevel severity = SeverityLevel.getLevelByName(levelName.ToUpperInvariant());
				if (severity != null)
				{
					logger.Level = toLevel(severity);
				}
			}
			for (int i = 1; i < parts.Length; i++)
			{
				string appenderName = parts[i].Trim();
				if (appenderName.Length == 0)
				{
					continue;
				}
				IAppender appender;
				if (!appenders.TryGetValue(appenderName, out appender))
				{
					appender = newAppender(appenderName, properties);
					appenders[appenderName] = appender;
				}
				if (appender != null)
				{
					logger.AddAppender(appender);
				}
			}
		}

		/// <returns>the appender the properties describe, or null when they name no class</returns>
		private static IAppender newAppender(string name, PropertiesGlue properties)
		{
			// Every setting of the appender is read from keys that begin with this prefix.
			string prefix = kAppenderPrefix + name;
			string className = trimmed(properties.getProperty(prefix));
			if (className == null)
			{
				return null;
			}
			string pattern = trimmed(properties.getProperty(prefix + ".layout.ConversionPattern"));
			ILayout layout = newLayout(pattern == null ? kDefaultPattern : pattern);
			AppenderSkeleton appender;
			string file = trimmed(properties.getProperty(prefix + ".File"));
			// A class name containing "File", in any case, writes a rolling file only when a File
			// is also given; otherwise the appender falls back to the console.
			if (className.IndexOf("File", StringComparison.OrdinalIgnoreCase) >= 0 && file != null)
			{
				RollingFileAppender fileAppender = new RollingFileAppender();
				fileAppender.File = file;
				fileAppender.AppendToFile = !"false".Equals(trimmed(properties.getProperty(prefix + ".Append")), StringComparison.OrdinalIgnoreCase);
				fileAppender.RollingStyle = RollingFileAppender.RollingMode.Size;
				string maxFileSize = trimmed(properties.getProperty(prefix + ".MaxFileSize"));
				if (maxFileSize != null)
				{
					// For example, "10MB" becomes 10 × 1048576 = 10485760 bytes.
					fileAppender.MaxFileSize = parseSize(maxFileSize);
				}
				string maxBackupIndex = trimmed(properties.getProperty(prefix + ".MaxBackupIndex"));
				int backups;
				// A backup count that is not an integer is ignored and log4net's default is kept.
				if (maxBackupIndex != null && int.TryParse(maxBackupIndex, out backups))
				{
					fileAppender.MaxSizeRollBackups = backups;
				}
				// MinimalLock opens the file for each write, so the file is not held open between
				// messages.
				fileAppender.LockingModel = new FileAppender.MinimalLock();
				appender = fileAppender;
			}
			else
			{
				ConsoleAppender console = new ConsoleAppender();
				string target = trimmed(properties.getProperty(prefix + ".Target"));
				// A Target ending in "err", in any case, selects standard error; any other, or
				// none, selects standard output.
				console.Target = target != null && target.EndsWith("err", StringComparison.OrdinalIgnoreCase) ? ConsoleAppender.ConsoleError : ConsoleAppender.ConsoleOut;
				appender = console;
			}
			appender.Name = name;
			appender.Layout = layout;
			string threshold = trimmed(properties.getProperty(prefix + ".Threshold"));
			if (threshold != null)
			{
				// An unknown threshold name leaves the appender without a threshold.
				SeverityLevel severity = SeverityLevel.getLevelByName(threshold.ToUpperInvariant());
				if (severity != null)
				{
					appender.Threshold = toLevel(severity);
				}
			}
			// log4net applies an appender's options only here, so every property is set before
			// this call.
			appender.ActivateOptions();
			return appender;
		}

		private static ILayout newLayout(string pattern)
		{
			PatternLayout layout = new PatternLayout(pattern);
			layout.ActivateOptions();
			return layout;
		}

		/// <summary>Reads sizes written as 10MB, 512KB, 1GB or plain bytes.</summary>
		private static long parseSize(string size)
		{
			long multiplier = 1;
			string number = size.ToUpperInvariant();
			// For example, "512kb" is upper-cased to "512KB" and gives 512 × 1024 = 524288; "2048"
			// keeps the multiplier 1 and loses no characters.
			if (number.EndsWith("KB"))
			{
				multiplier = 1024L;
			}
			else if (number.EndsWith("MB"))
			{
				multiplier = 1024L * 1024L;
			}
			else if (number.EndsWith("GB"))
			{
				multiplier = 1024L * 1024L * 1024L;
			}
			if (multiplier != 1)
			{
				number = number.Substring(0, number.Length - 2);
			}
			// Trim lets a space stand before the unit, as in "10 MB".
			return long.Parse(number.Trim()) * multiplier;
		}

		private static string trimmed(string value)
		{
			if (value == null)
			{
				return null;
			}
			value = value.Trim();
			// A blank value reads as missing, so callers only need to test for null.
			return value.Length == 0 ? null : value;
		}

		private static Level toLevel(SeverityLevel severity)
		{
			if (severity == SeverityLevel.OFF) return Level.Off;
			if (severity == SeverityLevel.FATAL) return Level.Fatal;
			if (severity == SeverityLevel.ERROR) return Level.Error;
			if (severity == SeverityLevel.WARN) return Level.Warn;
			if (severity == SeverityLevel.INFO) return Level.Info;
			if (severity == SeverityLevel.VERBOSE) return kVerbose;
			if (severity == SeverityLevel.DEBUG) return Level.Debug;
			if (severity == SeverityLevel.TRACE) return Level.Trace;
			// Any other value, ALL included, maps to Level.All.
			return Level.All;
		}

		private static SeverityLevel toSeverity(Level level)
		{
			if (level >= Level.Off) return SeverityLevel.OFF;
			if (level >= Level.Fatal) return SeverityLevel.FATAL;
			if (level >= Level.Error) return SeverityLevel.ERROR;
			if (level >= Level.Warn) return SeverityLevel.WARN;
			if (level >= Level.Info) return SeverityLevel.INFO;
			// VERBOSE is tested after INFO and before DEBUG, matching where its value lies, so a
			// level between INFO and VERBOSE comes back as VERBOSE.
			if (level >= kVerbose) return SeverityLevel.VERBOSE;
			if (level >= Level.Debug) return SeverityLevel.DEBUG;
			if (level >= Level.Trace) return SeverityLevel.TRACE;
			return SeverityLevel.ALL;
		}
	}
}

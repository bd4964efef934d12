using System;
using System.Text;
using System.Text.RegularExpressions;
using com.melsabex.util;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.errors
{
	/// <summary>
	/// The agent's error filters, read from its properties when first used and again on every
	/// configuration change:
	/// <code>introscope.agent.errorsnapshots.enable</code> (error snapshots on, default true),
	/// <code>introscope.agent.errorsnapshots.ignore.N</code> (messages to ignore, '*' matching any
	/// text), the SOAP fault switches <code>introscope.agent.soapfaults.ignore</code>,
	/// <code>introscope.agent.webservices.soapfaults.ignore</code> and
	/// <code>introscope.agent.wcf.soapfaults.ignore</code> (all default false), and
	/// <code>introscope.agent.wcf.faults.ignore.N</code> (WCF fault messages that are ignored while
	/// WCF SOAP faults are ignored).
	/// </summary>
	public sealed class ErrorReportingService
	{
		public const string kSnapshotEnableKey = "introscope.agent.errorsnapshots.enable";
		public const string kIgnorePrefix = "introscope.agent.errorsnapshots.ignore";
		public const string kIgnoreSoapFaultKey = "introscope.agent.soapfaults.ignore";
		public const string kIgnoreWebServiceSoapFaultKey = "introscope.agent.webservices.soapfaults.ignore";
		public const string kIgnoreWCFServiceSoapFaultKey = "introscope.agent.wcf.soapfaults.ignore";
		public const string kWCFFaultIgnorePrefix = "introscope.agent.wcf.faults.ignore";

		/// <summary>
		/// Whether error snapshots are sent.
		/// </summary>
		public static volatile bool fIsSnapshotEnabled = true;

		private static volatile Regex[] sIgnorePatterns = new Regex[0];
		private static volatile Regex[] sWCFFaultIgnorePatterns = new Regex[0];
		private static volatile bool sIgnoreSoapFault;
		private static volatile bool sIgnoreWebServiceSoapFault;
		private static volatile bool sIgnoreWCFServiceSoapFault;

		static ErrorReportingService()
		{
			try
			{
				IAgent agent = AgentShim.getAgent();
				configure(agent.IAgent_getIndexedProperties());
				agent.addConfigurationListener(new ConfigurationListener());
			}
			catch (AgentNotAvailableException e)
			{
				AgentShim.handleError("ErrorReportingService cannot access agent through AgentShim", e);
			}
		}

		private ErrorReportingService()
		{
		}

		private static void configure(IndexedProperties properties)
		{
			fIsSnapshotEnabled = properties.getBooleanProperty(kSnapshotEnableKey, true);
			sIgnorePatterns = toPatterns(properties.getAndCondenseAllTrimmedIndexedProperties(kIgnorePrefix));
			sWCFFaultIgnorePatterns = toPatterns(properties.getAndCondenseAllTrimmedIndexedProperties(kWCFFaultIgnorePrefix));
			sIgnoreSoapFault = properties.getBooleanProperty(kIgnoreSoapFaultKey, false);
			sIgnoreWebServiceSoapFault = properties.getBooleanProperty(kIgnoreWebServiceSoapFaultKey, false);
			sIgnoreWCFServiceSoapFault = properties.getBooleanProperty(kIgnoreWCFServiceSoapFaultKey, false);
		}

		/// <summary>
		/// Whether the error message matches one of the ignore patterns.
		/// </summary>
		public static bool shouldIgnore(string errorMessage)
		{
			return matchesAny(sIgnorePatterns, errorMessage);
		}

		/// <summary>
		/// Whether the message matches one of the WCF fault ignore patterns.
		/// </summary>
		public static bool shouldIgnoreWCFFault(string faultMessage)
		{
			return matchesAny(sWCFFaultIgnorePatterns, faultMessage);
		}

		public static bool shouldIgnoreSoapFault()
		{
			return sIgnoreSoapFault;
		}

		public static bool shouldIgnoreWebServiceSoapFault()
		{
			return sIgnoreWebServiceSoapFault;
		}

		/// <summary>
		/// Whether SOAP faults of WCF services are ignored.
		/// </summary>
		public static bool shouldIgnoreWCFServcieSoapFault()
		{
			return sIgnoreWCFServiceSoapFault;
		}

		/// <summary>
		/// Reports an error of the managed application unless it is ignored; true when it was
		/// taken (see ErrorSnapshotFeatureFactory.flagErrorInManagedApplication).
		/// </summary>
		public static bool flagErrorInManagedApplication(string errorMessage)
		{
			if (shouldIgnore(errorMessage))
			{
				return false;
			}
			return ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(errorMessage);
		}

		private static bool matchesAny(Regex[] patterns, string message)
		{
			if (message == null)
			{
				return false;
			}
			for (int i = 0; i < patterns.Length; i++)
			{
				if (patterns[i].IsMatch(message))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// '*' matches any text; everything else matches itself, over the whole message.
		/// </summary>
		private static Regex[] toPatterns(string[] globs)
		{
			Regex[] patterns = new Regex[globs.Length];
			for (int i = 0; i < globs.Length; i++)
			{
				string[] literals = globs[i].Split('*');
				StringBuilder expression = new StringBuilder("^");
				for (int j = 0; j < literals.Length; j++)
				{
					if (j > 0)
					{
						expression.Append(".*");
					}
					expression.Append(Regex.Escape(literals[j]));
				}
				expression.Append('$');
				patterns[i] = new Regex(expression.ToString(), RegexOptions.Singleline);
			}
			return patterns;
		}

		private class ConfigurationListener : IConfigurationListener
		{
			public virtual void onChange(IndexedProperties newProps)
			{
				configure(newProps);
			}
		}
	}
}

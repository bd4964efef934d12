/*
 * Reads LeakHunter configuration from indexed properties once, at construction, checks ranges, and
 * reports each chosen value through the feedback channel; accessors then serve the values to the
 * rest of LeakHunter. The enable flag is read first. When it is off, no other setting is loaded
 * and each keeps its default, but the bad-collection filter is still built from the
 * ignore-prefixed properties. When an agent is available, a configuration listener is registered,
 * and that listener updates only the collect-allocation-stack-traces flag afterwards. The log file
 * class and the metrics class read their settings through this object.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.properties;
using com.melsabex.util.resource;
using com.melsabex.util.text;
using System;

namespace com.melsabex.introscope.agent.leakhunter
{
	/*
	JavaSourceFileGuid:0bfbd956-58f5-45a1-abeb-c5dbfe44514d
	JavaSourceFileName:LeakHunterSettings.java
	*/
	public sealed class LeakHunterSettings
	{
		internal LeakHunterSettings(IndexedProperties properties, IModuleFeedbackChannel feedback, IStringLocalizer localizer, IResource resource)
		{
			// Feedback, localizer and resource must be stored before any load method runs, since
			// each loader reports through the first two and loadLogFileLocation uses the resource.
			fFeedback = feedback;
			fLocalizer = localizer;
			fResource = resource;
			fEnabled = loadEnabled(properties);
			fLogFileAppend = fEnabled?loadLogFileAppend(properties) : kLogFileAppendDefaultValue;
			fLogFileLocation = fEnabled?loadLogFileLocation(properties):kLogFileLocationDefaultValue;
			fLeakSensitivity = fEnabled?loadLeakSensitivity(properties):kLeakSensitivityDefaultValue;
			fTimeoutInMinutes = fEnabled?loadTimeoutInMinutes(properties):kTimeoutInMinutesDefaultValue;
			fPotentialLeakLimit = fEnabled?loadPotentialLeakLimit(properties):kPotentialLeakLimitDefaultValue;
			fTrackedReferenceLimit = fEnabled?loadTrackedReferenceLimit(properties):kTrackedReferenceLimitDefaultValue;
			fPollPeriodInSeconds = fEnabled?loadPollPeriodInSeconds(properties):kPollPeriodInSecondsDefaultValue;
			fCollectAllocationStackTraces = fEnabled?loadCollectAllocationStackTraces(properties):kCollectAllocationStackTracesDefaultValue;
			// The filter is built whether or not LeakHunter is enabled, so getBadCollectionFilter
			// returns a filter after construction.
			fBadCollectionFilter = new BadCollectionFilter(properties.getAndCondenseAllTrimmedIndexedProperties(kBadCollectionGlobListKeyPrefix));

			try 
			{
				// When no agent is available, fAgent stays null and no listener is registered, so
				// later property changes are not picked up.
				fAgent = AgentShim.getAgent();
				fListener = new AnonymousClassIConfigurationListener(this);
				fAgent.addConfigurationListener(fListener);
			}
			catch (AgentNotAvailableException)
			{
				// in our unit tests, there will never be an agent, so don't
				// register for callbacks
			}		
		}

		/*
		JavaClassName:LeakHunterSettings$1
		*/
		private class AnonymousClassIConfigurationListener:IConfigurationListener
		{
			/// <summary>
			/// Holds a reference back to the settings object whose flag it updates; InitBlock only
			/// stores that reference.
			/// </summary>
			public AnonymousClassIConfigurationListener(LeakHunterSettings enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(LeakHunterSettings enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private LeakHunterSettings enclosingInstance;
			public LeakHunterSettings Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			/// <summary>
			/// Runs on each configuration change. It rereads only the stack-trace flag, with the
			/// same default as at startup, and writes it back and logs through the agent's feedback
			/// channel only when the value differs. It does not check whether LeakHunter is
			/// enabled.
			/// </summary>
			public void  onChange(com.melsabex.util.properties.IndexedProperties props)
			{
					Boolean collectAllocationStackTraces = props.safeGetBooleanProperty(kCollectAllocationStackTracesPropertyKey,
						kCollectAllocationStackTracesDefaultValue,
						this.Enclosing_Instance.getModuleFeedback(),
						this.Enclosing_Instance.getStringLocalizer());
					if (this.Enclosing_Instance.fCollectAllocationStackTraces != collectAllocationStackTraces)
					{
						this.Enclosing_Instance.fCollectAllocationStackTraces = collectAllocationStackTraces;
						this.Enclosing_Instance.fAgent.IAgent_getModuleFeedback().info("Leakhunter CollectAllocationStackTraces property has been updated to " + this.Enclosing_Instance.fCollectAllocationStackTraces);
					}
			}
		}
		#region Configuration Property Keys and Default Values

		/// <summary>
		/// The other keys are built by appending to this prefix; e.g. the append key becomes
		/// "introscope.agent.leakhunter.logfile.append".
		/// </summary>
		private const String kLeakHunterPropertyPrefix = "introscope.agent.leakhunter.";
		private static readonly String kEnablePropertyKey = "introscope.agent.leakhunter.enable";
		private const Boolean kEnableDefaultValue = false;
	
		private static readonly String kLeakHunterLogFilePropertyPrefix = kLeakHunterPropertyPrefix + "logfile.";
		private static readonly String kLogFileAppendPropertyKey = kLeakHunterLogFilePropertyPrefix + "append";
		private const Boolean kLogFileAppendDefaultValue = false;
		private static readonly String kLogFileLocationPropertyKey = kLeakHunterLogFilePropertyPrefix + "location";
		/// <summary>
		/// A null location means no log file; the log file class then writes to a null output
		/// stream.
		/// </summary>
		private const String kLogFileLocationDefaultValue = null;

		private static readonly String kLeakSensitivityPropertyKey = kLeakHunterPropertyPrefix + "leakSensitivity";
		/// <summary>
		/// Valid values run from 1 to 10, enforced in loadLeakSensitivity; the detector indexes its
		/// tables with the value minus one.
		/// </summary>
		private const int kLeakSensitivityDefaultValue = 5;

		private static readonly String kTimeoutInMinutesPropertyKey = kLeakHunterPropertyPrefix + "timeoutInMinutes";
		/// <summary>
		/// A configured value of 0 turns the timeout off; see hasTimeout.
		/// </summary>
		public const int kTimeoutInMinutesDefaultValue = 120; // 2 hours

		private static readonly String kPotentialLeakLimitPropertyKey = kLeakHunterPropertyPrefix + "potentialLeakLimit";
		private const int kPotentialLeakLimitDefaultValue = 1000;

		private static readonly String kTrackedReferenceLimitPropertyKey = kLeakHunterPropertyPrefix + "trackedReferenceLimit";
		private const int kTrackedReferenceLimitDefaultValue = 100000;

		// 1 second is the minimum amount of time that LeakHunter should ever poll, 1 second prevents flooding
		public static readonly String kPollPeriodInSecondsPropertyKey = kLeakHunterPropertyPrefix + "pollPeriodInSeconds";
		public const int kPollPeriodInSecondsDefaultValue = 15; // seconds
	
		private static readonly String kCollectAllocationStackTracesPropertyKey = kLeakHunterPropertyPrefix + "collectAllocationStackTraces";
		private const Boolean kCollectAllocationStackTracesDefaultValue = false;
	
		/// <summary>
		/// Prefix of the indexed ignore entries, which are trimmed and condensed before being
		/// handed to BadCollectionFilter.
		/// </summary>
		public static readonly String kBadCollectionGlobListKeyPrefix = kLeakHunterPropertyPrefix + "ignore";
		#endregion

		#region Accessor Methods
		public IModuleFeedbackChannel getModuleFeedback()
		{
			return fFeedback;
		}
	
		public IStringLocalizer getStringLocalizer()
		{
			return fLocalizer;
		}
		#endregion

		#region Configuration Property Loading methods
		/// <summary>
		/// Reports enabled or disabled in either case; an absent property yields the default,
		/// false.
		/// </summary>
		private Boolean loadEnabled(IndexedProperties properties)
		{
			Boolean enabled = properties.safeGetBooleanProperty(kEnablePropertyKey,
															kEnableDefaultValue,
															getModuleFeedback(),
															getStringLocalizer());
			if (enabled)
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Settings_Enabled"));
			}
			else
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Settings_Disabled"));
			}
			return enabled;
		}
	
		private Boolean loadLogFileAppend(IndexedProperties properties)
		{
			return properties.safeGetBooleanProperty(	kLogFileAppendPropertyKey,
													kLogFileAppendDefaultValue,
													getModuleFeedback(),
													getStringLocalizer());
		}
	
		/// <summary>
		/// Returns a canonical path or null. Empty after trimming counts as absent. A relative path
		/// is rebased only when the resource is file-based: if it resolves under the working
		/// directory, it is placed next to the resource instead. Every non-null result then goes
		/// through safeGetCanonicalPath.
		/// </summary>
		private String loadLogFileLocation(IndexedProperties properties)
		{
			String result = properties.getTrimmedProperty(kLogFileLocationPropertyKey, kLogFileLocationDefaultValue);
			
			if (result != null && result.Length == 0)
			{
				result = null; // empty property so treat as null
			}
	
			if (result == null)
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Settings_No_Log_File"));
			}
			else
			{
				FileGlue resultFile = new FileGlue(result);
				// fix up the result so that it works when the app loads resources from a jar file
				if (!resultFile.isAbsolute())
				{
					if (fResource != null && fResource.IResource_isFileResource())
					{
						FileGlue absoluteResultFile = new FileGlue(resultFile.getAbsolutePath());
						// E.g. with the resource at /opt/agent/conf/agent.profile and the location
						// logs/leak.log, the result becomes /opt/agent/conf/logs/leak.log.
						if (absoluteResultFile.getParent().StartsWith(SystemGlue.getProperty("user.dir")))
						{
							//relative to the resource path
							FileGlue resourceDir = new FileGlue(fResource.IResource_getLocation()).getParentFile();
							result = resourceDir.getPath() + System.IO.Path.DirectorySeparatorChar + result;
						}
						else
						{
							result = absoluteResultFile.getAbsolutePath();
						}
					}
				}
				ExtendedFile resultPath = new ExtendedFile(result);
				result = resultPath.safeGetCanonicalPath();
			}
			return result;
		}
	
		private int loadLeakSensitivity(IndexedProperties properties)
		{
			int leakSensitivity = properties.safeGetIntProperty(	kLeakSensitivityPropertyKey,
				kLeakSensitivityDefaultValue,
				getModuleFeedback(),
				getStringLocalizer());
			// Out-of-range values are reported and replaced by the default; e.g. 12 becomes 5.
			if ( (leakSensitivity < 1) || (leakSensitivity > 10) )
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Invalid_Leak_Sensitivity",
					Convert.ToString(leakSensitivity),
					Convert.ToString(kLeakSensitivityDefaultValue)));
				leakSensitivity = kLeakSensitivityDefaultValue;
			}
			else
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Leak_Sensitivity",Convert.ToString(leakSensitivity)));
			}
			return leakSensitivity;
		}
	
		private int loadTimeoutInMinutes(IndexedProperties properties)
		{
			int result = properties.safeGetNonNegativeIntProperty(	kTimeoutInMinutesPropertyKey,
																kTimeoutInMinutesDefaultValue,
																getModuleFeedback(),
																getStringLocalizer());
			// The non-negative getter is used, so 0 is the smallest value it returns, and 0 means
			// no timeout.
			if (result == 0)
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Settings_No_Timeout"));
			}
			else
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Timeout_In_Minutes",Convert.ToString(result)));
			}
			return result;
		}
	
		private int loadPotentialLeakLimit(IndexedProperties properties)
		{
			int result = kPotentialLeakLimitDefaultValue;
			// The value is read and reported only when the key is present; otherwise the default
			// is used without any message.
			if (properties.getProperty(kPotentialLeakLimitPropertyKey) != null)
			{
				result = properties.safeGetPositiveIntProperty(	kPotentialLeakLimitPropertyKey,
																kPotentialLeakLimitDefaultValue,
																getModuleFeedback(),
																getStringLocalizer());
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Potential_Leak_Limit", Convert.ToString(result)));
			}
			return result;
		}
	
		private int loadTrackedReferenceLimit(IndexedProperties properties)
		{
			int result = kTrackedReferenceLimitDefaultValue;
			// Same rule as the potential leak limit: read and reported only when the key is
			// present.
			if (properties.getProperty(kTrackedReferenceLimitPropertyKey) != null)
			{
				result = properties.safeGetPositiveIntProperty(	kTrackedReferenceLimitPropertyKey,
																kTrackedReferenceLimitDefaultValue,
																getModuleFeedback(),
																getStringLocalizer());
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Tracked_Reference_Limit", Convert.ToString(result)));
			}
			return result;
		}
	
		private int loadPollPeriodInSeconds(IndexedProperties properties)
		{
			int result = kPollPeriodInSecondsDefaultValue;
			// Same rule again; the positive getter keeps the period at 1 second or more.
			if (properties.getProperty(kPollPeriodInSecondsPropertyKey) != null)
			{
				result = properties.safeGetPositiveIntProperty(	kPollPeriodInSecondsPropertyKey,
																kPollPeriodInSecondsDefaultValue,
																getModuleFeedback(),
																getStringLocalizer());
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Polling_Period", Convert.ToString(result)));
			}
			return result;
		}
	
		private Boolean loadCollectAllocationStackTraces(IndexedProperties properties)
		{
			Boolean result = properties.safeGetBooleanProperty(	kCollectAllocationStackTracesPropertyKey,
																kCollectAllocationStackTracesDefaultValue,
																getModuleFeedback(),
																getStringLocalizer());
			if (result)
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Settings_Collect_Allocation_Stack_Traces"));
			}
			else
			{
				getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Settings_Do_Not_Collect_Allocation_Stack_Traces"));
			}
			return result;
		}
		#endregion

		public Boolean isEnabled()
		{
			return fEnabled;
		}
	
		public Boolean isAppendMode()
		{
			return fLogFileAppend;
		}
	
		public String getLogFileLocation()
		{
			return fLogFileLocation;
		}
	
		public int getLeakSensitivity()
		{
			return fLeakSensitivity;
		}
		
		/// <summary>
		/// True for any positive value; 0 means no timeout.
		/// </summary>
		public Boolean hasTimeout()
		{
			return fTimeoutInMinutes > 0;
		}
	
		public long getTimeoutInMinutes()
		{
			return fTimeoutInMinutes;
		}

		public int getPotentialLeakLimit()
		{
			return fPotentialLeakLimit;
		}
	
		public int getTrackedReferenceLimit()
		{
			return fTrackedReferenceLimit;
		}
	
		public int getPollPeriodInSeconds()
		{
			return fPollPeriodInSeconds;
		}
	
		public bool collectAllocationStackTraces()
		{
			return fCollectAllocationStackTraces;
		}
	
		/// <summary>
		/// Adds to the same filter that getBadCollectionFilter returns, so callers already holding
		/// it see the change.
		/// </summary>
		public void addToIgnoreList(String className)
		{
			fBadCollectionFilter.ignoreClassOfName(className);
		}
	
		public BadCollectionFilter getBadCollectionFilter()
		{
			return fBadCollectionFilter;
		}
		
		#region Private Member Variables
		/// <summary>
		/// Initializers match the defaults; the constructor overwrites each of these from the load
		/// methods or from the same defaults.
		/// </summary>
		private Boolean fEnabled = kEnableDefaultValue;
		private Boolean fLogFileAppend = kLogFileAppendDefaultValue;
		private String fLogFileLocation = kLogFileLocationDefaultValue;
		private int fLeakSensitivity = kLeakSensitivityDefaultValue;
		private long fTimeoutInMinutes = kTimeoutInMinutesDefaultValue;
		private int fPotentialLeakLimit = kPotentialLeakLimitDefaultValue;
		private int fTrackedReferenceLimit = kTrackedReferenceLimitDefaultValue;
		private int fPollPeriodInSeconds = kPollPeriodInSecondsDefaultValue;
		private Boolean fCollectAllocationStackTraces = kCollectAllocationStackTracesDefaultValue;
		private IModuleFeedbackChannel fFeedback = null;
		private IStringLocalizer fLocalizer = null;
		private IResource fResource = null;
		private BadCollectionFilter fBadCollectionFilter = null;
		private IAgent fAgent = null;
		private IConfigurationListener fListener = null;
		#endregion
	}
}

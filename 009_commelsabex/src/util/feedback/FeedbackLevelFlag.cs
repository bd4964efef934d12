using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.feedback
{
	public class FeedbackLevelFlag
	{
		/*
		* Used to find out when the logging level was last updated. This is
		* a singleton across the system.
		*/
		private static long sLastUpdate = SystemGlue.currentTimeMillis();
		
		private IModuleFeedbackChannel fFeedback;
		private Module fModule;
		private SeverityLevel fLevel;
		/// <summary>
		/// Starts at 0, which differs from the current-time stamp, so the first Enabled() call
		/// queries the channel.
		/// </summary>
		private long fTimeStamp;
		private bool fCachedValue;
		
		/// <summary>
		/// Builds a new Module from the channel's name. Because equality is by name, it matches the
		/// channel's own module.
		/// </summary>
		public FeedbackLevelFlag(IModuleFeedbackChannel feedback, SeverityLevel level):this(feedback, new Module(feedback.getModuleName()), level)
		{
		}
		
		public FeedbackLevelFlag(IModuleFeedbackChannel feedback, Module module, SeverityLevel level)
		{
			fFeedback = feedback;
			fModule = module;
			fLevel = level;
		}
		
		/// <summary>
		/// Queries the channel only when the shared stamp has moved since this flag last checked;
		/// otherwise the cached answer is returned.
		/// </summary>
		public bool Enabled()
		{
			if (fTimeStamp != sLastUpdate)
			{
				fTimeStamp = sLastUpdate;
				fCachedValue = UncachedCheck();
			}
			return fCachedValue;
		}
		
		private bool UncachedCheck()
		{
			if (fLevel == SeverityLevel.DEBUG)
			{
				return fFeedback.isDebugEnabled(fModule);
			}
			else if (fLevel == SeverityLevel.TRACE)
			{
				return fFeedback.isTraceEnabled(fModule);
			}
			else if (fLevel == SeverityLevel.VERBOSE)
			{
				return fFeedback.isVerboseEnabled(fModule);
			}
			else if (fLevel == SeverityLevel.INFO)
			{
				return fFeedback.isInfoEnabled(fModule);
			}
			else if (fLevel == SeverityLevel.WARN)
			{
				return fFeedback.isWarningEnabled(fModule);
			}
			else if (fLevel == SeverityLevel.ERROR)
			{
				return fFeedback.isErrorEnabled(fModule);
			}
			// Any level not listed above counts as enabled.
			return true;
		}
		
		/// <summary> If you change the logging configuration, even confguration unrelated to this module.
		/// you need to call LogConfigurationChanged() to update all loggers.
		/// </summary>
		public static void  LogConfigurationChanged()
		{
			// Moving the shared stamp makes every flag recheck once on its next Enabled() call.
			sLastUpdate = SystemGlue.currentTimeMillis();
		}
	}
}

/*
 * Wraps an application-level feedback channel for one module, sending logging through the
 * DelegatingFeedbackChannel base and adding application and asynchronous configuration calls. The
 * baseIs*Enabled methods expose the base class's level checks so the nested CheckLevel subclasses
 * can reach them through their enclosing instance. CheckLevel.isEnabled puts an IAgedMap in front
 * of those checks: a hit returns the stored flag, and a miss asks the delegate and stores the
 * answer. Configuration and heartbeat calls are cast to the richer delegate interfaces. The
 * asynchronous ones fall back to a warning on the module when the delegate lacks
 * IAsynchFeedbackChannel.
 */
using com.melsabex.util.adt;
using com.melsabex.util.heartbeat;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.resource;

namespace com.melsabex.util.feedback
{
	public sealed class CachingDelegatingFeedbackChannel:DelegatingFeedbackChannel, IApplicationFeedbackChannel, IModuleFeedbackChannel, IAsynchFeedbackChannel
	{
		/// <summary>
		/// Accepting only an IApplicationFeedbackChannel lets containsLoggingConfiguration,
		/// setConfiguration(PropertiesGlue) and setRootVerbose cast fDelegate back without a type
		/// test, as long as fDelegate is not replaced.
		/// </summary>
		public CachingDelegatingFeedbackChannel(IApplicationFeedbackChannel delegate_Renamed, Module module):base(delegate_Renamed, module)
		{
		}
		
		public void  setMapFactory(IConcurrentMapFactory factory)
		{
		}
		
		/// <summary>
		/// Calls the DelegatingFeedbackChannel implementation, which asks the delegate about the
		/// given module. The six baseIs* methods give the nested level checks a public route to
		/// these base calls.
		/// </summary>
		public bool baseIsDebugEnabled(Module module)
		{
			return base.isDebugEnabled(module);
		}
		
		public bool baseIsErrorEnabled(Module module)
		{
			return base.isErrorEnabled(module);
		}
		
		public bool baseIsInfoEnabled(Module module)
		{
			return base.isInfoEnabled(module);
		}
		
		public bool baseIsTraceEnabled(Module module)
		{
			return base.isTraceEnabled(module);
		}
		
		public bool baseIsVerboseEnabled(Module module)
		{
			return base.isVerboseEnabled(module);
		}
		
		public bool baseIsWarningEnabled(Module module)
		{
			return base.isWarningEnabled(module);
		}
		
		
		/// <summary>
		/// Base for one cached level test per severity: subclasses supply only the uncached lookup,
		/// and isEnabled places the map in front of it.
		/// </summary>
		public abstract class CheckLevel
		{
			public abstract bool getLevelFromUnderlyingLayer(Module module);
			
			/// <summary>
			/// Looks the module up in the map first and returns a stored BooleanGlue without asking
			/// the delegate. On a miss the level comes from getLevelFromUnderlyingLayer and is
			/// stored as the shared kTrue or kFalse instance. With a null map nothing is cached and
			/// every call goes to the underlying layer. Example: the first debug check for a module
			/// with debug on misses, gets true and stores kTrue; a later check, while the entry is
			/// still held, returns true from the map.
			/// </summary>
			public bool isEnabled(Module key, IAgedMap map)
			{
				if (map != null)
				{
					object value_Renamed = map.getAged(key);
					if (value_Renamed != null)
					{
						// Only this method writes to the map here, and it stores BooleanGlue
						// values under Module keys; any other value type would fail this cast.
						return ((BooleanGlue) value_Renamed).booleanValue();
					}
				}
				bool level = getLevelFromUnderlyingLayer(key);
				if (map != null)
				{
					map.addAged(key, level?BooleanGlue.kTrue:BooleanGlue.kFalse);
				}
				return level;
			}
		}
		/// <summary>
		/// Each of the six subclasses keeps the channel it was created with and routes its lookup
		/// to one matching baseIs*Enabled call, here the debug check.
		/// </summary>
		private class DebugCheckLevel:CheckLevel
		{
			public DebugCheckLevel(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CachingDelegatingFeedbackChannel enclosingInstance;
			public CachingDelegatingFeedbackChannel Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override bool getLevelFromUnderlyingLayer(Module module)
			{
				return Enclosing_Instance.baseIsDebugEnabled(module);
			}
		}
		/// <summary>
		/// Same pattern as DebugCheckLevel, routed to the trace check.
		/// </summary>
		private class TraceCheckLevel:CheckLevel
		{
			public TraceCheckLevel(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CachingDelegatingFeedbackChannel enclosingInstance;
			public CachingDelegatingFeedbackChannel Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override bool getLevelFromUnderlyingLayer(Module module)
			{
				return Enclosing_Instance.baseIsTraceEnabled(module);
			}
		}
		private class VerboseCheckLevel:CheckLevel
		{
			public VerboseCheckLevel(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CachingDelegatingFeedbackChannel enclosingInstance;
			public CachingDelegatingFeedbackChannel Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override bool getLevelFromUnderlyingLayer(Module module)
			{
				return Enclosing_Instance.baseIsVerboseEnabled(module);
			}
		}
		private class WarningCheckLevel:CheckLevel
		{
			public WarningCheckLevel(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CachingDelegatingFeedbackChannel enclosingInstance;
			public CachingDelegatingFeedbackChannel Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override bool getLevelFromUnderlyingLayer(Module module)
			{
				return Enclosing_Instance.baseIsWarningEnabled(module);
			}
		}
		private class InfoCheckLevel:CheckLevel
		{
			public InfoCheckLevel(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CachingDelegatingFeedbackChannel enclosingInstance;
			public CachingDelegatingFeedbackChannel Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override bool getLevelFromUnderlyingLayer(Module module)
			{
				return Enclosing_Instance.baseIsInfoEnabled(module);
			}
		}
		private class ErrorCheckLevel:CheckLevel
		{
			public ErrorCheckLevel(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CachingDelegatingFeedbackChannel enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private CachingDelegatingFeedbackChannel enclosingInstance;
			public CachingDelegatingFeedbackChannel Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override bool getLevelFromUnderlyingLayer(Module module)
			{
				return Enclosing_Instance.baseIsErrorEnabled(module);
			}
		}

        /// <summary>
        /// Answered entirely by the delegate; this channel keeps no configuration of its own.
        /// </summary>
        public bool containsLoggingConfiguration(PropertiesGlue properties)
        {
            return ((IApplicationFeedbackChannel)fDelegate).containsLoggingConfiguration(properties);
        }

        public void setConfiguration(PropertiesGlue properties)
        {
            ((IApplicationFeedbackChannel)fDelegate).setConfiguration(properties);
        }

        /// <summary>
        /// Only a delegate that implements IAsynchFeedbackChannel can join the heartbeat. Otherwise
        /// the call does nothing but log a warning for this channel's module, and that warning goes
        /// through the same delegate.
        /// </summary>
        public void addAsyncLoggingToHeartbeat(IntervalHeartbeat commonHeartbeat)
        {
            if (fDelegate != null && fDelegate is IAsynchFeedbackChannel)
            {
                ((IAsynchFeedbackChannel)fDelegate).addAsyncLoggingToHeartbeat(commonHeartbeat);
                return ;
            }
            warn(fModule, "Cannot initialize log hearthbeat because the log implementation is not asynchronous");
        }


        /// <summary>
        /// Uses the same test and fallback as addAsyncLoggingToHeartbeat: the call is forwarded to
        /// an asynchronous delegate, and otherwise only a warning is logged.
        /// </summary>
        public void setConfiguration(ConfigurationWatcher configurationWatcher, IResource profileResource)
        {
            if (fDelegate != null && fDelegate is IAsynchFeedbackChannel)
            {
                ((IAsynchFeedbackChannel)fDelegate).setConfiguration(configurationWatcher, profileResource);
                return ;
            }
            warn(fModule, "Cannot set configuration for heartbeat because the log implementation is not asynchronous");
        }

        /// <summary>
        /// Like the two-argument overload, but it also hands the listener to the delegate. With a
        /// non-asynchronous delegate the listener is never registered anywhere.
        /// </summary>
        public void setConfiguration(ConfigurationWatcher watcher, IResource configurationResource, IConfigurationListener listener)
        {
            if (fDelegate != null && fDelegate is IAsynchFeedbackChannel)
            {
                ((IAsynchFeedbackChannel)fDelegate).setConfiguration(watcher, configurationResource, listener);
                return ;
            }
            warn(fModule, "Cannot set configuration for heartbeat because the log implementation is not asynchronous");
        }

        /// <summary>
        /// Unlike the asynchronous calls, this one makes no type test before the cast.
        /// </summary>
        public void setRootVerbose()
        {
            ((IApplicationFeedbackChannel)fDelegate).setRootVerbose();
        }
	}
}

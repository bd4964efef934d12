using System;
using com.melsabex.introscope.agent.blame;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.recording;

using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util;
using com.melsabex.util.@extension;

namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>The allocator class which implements IBlameStackAllocator allows for pluggable BlameStack implementation 
	/// to accomodate the many variations on BundleTracing currently floating around.   This stack allocator implements 
	/// the ExtensionsBlameStackAllocator and that will allow new ways of collecting BundleTraces from our customers
	/// in a pluggable easy way</summary>
	public class ExtensionsBlameStackAllocator:IBlameStackAllocator
	{
		
		/// <summary> private state variables needed to construct a new blame stack 
		/// and allocate a new stack to each and every new thread interested in tracing
		/// 
		/// 
		/// </summary>
		/// <summary> state variable that keeps track of us supporting a consumer (captured lazily)
		/// </summary>
		private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		
		/// <summary> state variable that keeps track of us supporting some kind of localization 
		/// </summary>
		private com.melsabex.util.text.IStringLocalizer fLocalizer;
		
		/// <summary> listener which will be passed onto all the tracing stacks
		/// </summary>
		private com.melsabex.introscope.agent.transactiontrace.ITransactionTraceListener fListener;
		
		/// <summary> change listener
		/// </summary>
		private com.melsabex.introscope.agent.blame.IAllocatorChangeListener fChangeListener;
		
		/// <summary> registered class name (usually perf.TracingStack or perf.BlameStack)
		/// </summary>
		private System.Type fRegisteredExtensionBlameStack;
		
		/// <summary> clamping figure that applies to to all the children BlameStacks (tracing stacks)
		/// </summary>
		private int fTraceClamp;
		
		/// <summary> separate heartbeat will be initialized to flush out statistics 
		/// on a periodic basis </summary>
		private long fCacheFlushFrequency;
		
		/// <summary> indicates whether we should be allocating actual tracing stacks
		/// </summary>
		private bool fTraceEnabled;
		
		private IAgent fAgent;
		private com.melsabex.util.IConfigurationListener fConfigListener;
		
		public const string kBundledTraceEnablingProperty = "com.melsabex.introscope.agent.transactiontrace.boundaryTracing.enable";
		public const string kBundledTraceClampProperty = "com.melsabex.introscope.agent.transactiontrace.boundaryTracing.clamp";
		public const string kBundledTraceCacheFlushFrequency = "com.melsabex.introscope.agent.transactiontrace.boundaryTracing.cacheFlushFrequency";
		public const int kBundledTraceSizeDefaultValue = 1000;
		/// <summary>
		/// Used when the clamp property is absent.
		/// </summary>
		public const int kBundledTraceClampDefaultValue = 10000;
		/// <summary>
		/// In days; it is converted to milliseconds wherever it is read.
		/// </summary>
		public const long kBundledTraceCacheFlushDefaultValue = 30L;
		/// <summary>
		/// 86,400,000 ms; the L suffix makes the later products long: the default 30 days give
		/// 2,592,000,000 ms, which is beyond the int range.
		/// </summary>
		private const long kNumberOfMillisecsInOneDay = 24 * 60 * 60 * 1000L;
		
		/// <summary>
		/// Fields change only when a value differs, and only stacks allocated afterwards see the
		/// new values, since each allocation passes copies.
		/// </summary>
		private void  checkAndUpdate(IndexedProperties props)
		{
			//Guard against the unlikely minor race condition where some of the properties haven't hit yet
			int newTraceClamp = props.getIntProperty(kBundledTraceClampProperty, kBundledTraceClampDefaultValue);
			bool newTraceEnabled = props.getBooleanProperty(kBundledTraceEnablingProperty, true);
			long newCacheFlushFrequency = props.getLongProperty(kBundledTraceCacheFlushFrequency, kBundledTraceCacheFlushDefaultValue) * kNumberOfMillisecsInOneDay; //days
			if ((newTraceClamp != fTraceClamp) || (newTraceEnabled != fTraceEnabled) || (fCacheFlushFrequency != newCacheFlushFrequency))
			{
				fTraceClamp = newTraceClamp;
				fTraceEnabled = newTraceEnabled;
				fCacheFlushFrequency = newCacheFlushFrequency;
				fFeedback.info("DependencyMap properties were changed and reconfigured"); //$NON-NLS-1$
			}
		}
		
		/* (non-Javadoc)
		* @see com.melsabex.introscope.agent.BlameStackAllocator#isTraceExtensionEnabled()
		*/
		public virtual bool isTraceExtensionEnabled()
		{
			return fTraceEnabled;
		}
		
		/* (non-Javadoc)
		* @see com.melsabex.introscope.agent.BlameStackAllocator#registerExtensionBlameStack(java.lang.reflect.Constructor)
		*/
		public virtual void  registerExtensionBlameStack(System.Type extensionStack)
		{
			// Until this runs, fTraceEnabled is false, so allocateBlameStack hands out
			// NullBlameStack.
			fTraceClamp = fAgent.IAgent_getIndexedProperties().getIntProperty(kBundledTraceClampProperty, kBundledTraceClampDefaultValue);
			fTraceEnabled = fAgent.IAgent_getIndexedProperties().getBooleanProperty(kBundledTraceEnablingProperty, true);
			fCacheFlushFrequency = (long) (fAgent.IAgent_getIndexedProperties().getLongProperty(kBundledTraceCacheFlushFrequency, kBundledTraceCacheFlushDefaultValue) * kNumberOfMillisecsInOneDay); //days
			
			/*  set up dynamic property listening  */
			fConfigListener = new ExtensionStackConfigurationListener(this);
			// Each call adds another listener; the controller calls this only once, guarded by
			// fWasAllocatorRegistered.
			fAgent.addConfigurationListener(fConfigListener);
			fRegisteredExtensionBlameStack = extensionStack;
		}
		
		/* (non-Javadoc)
		* @see com.melsabex.introscope.agent.BlameStackAllocator#allocateBlameStack()
		*/
		public virtual IBlameStack allocateBlameStack(com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy policy)
		{
			if (fTraceEnabled)
			{
				try
				{
					// The plugin type must expose exactly this five-argument constructor; it is
					// looked up again on every allocation.
					System.Reflection.ConstructorInfo constructor = com.melsabex.dotnetglue.java.lang.ClassGlue.getConstructor(fRegisteredExtensionBlameStack, new System.Type[]{typeof(com.melsabex.util.feedback.IModuleFeedbackChannel), typeof(com.melsabex.util.text.IStringLocalizer), typeof(com.melsabex.introscope.agent.transactiontrace.ITransactionTraceListener), typeof(com.melsabex.dotnetglue.java.lang.IntegerGlue), typeof(com.melsabex.dotnetglue.java.lang.LongGlue)});
					IBlameStack rawStack = (IBlameStack) constructor.Invoke(new System.Object[]{fFeedback, fLocalizer, fListener, new IntegerGlue(fTraceClamp), new LongGlue(fCacheFlushFrequency)});
					// The wrapper is applied to every stack that is successfully built.
					return new DuplicateHandlingBlameStack(rawStack);
				}
				catch (System.Exception ex)
				{
					fAgent.IAgent_getModuleFeedback().error("ExtensionsBlameStackAllocator: allocate blame stack failed with " + ex.Message);
					//no such constructor exists, should not happen
					fAgent.IAgent_getModuleFeedback().debug(ex);
					// Callers never get null: a failed construction falls back to a
					// NullBlameStack.
					return new NullBlameStack();
				}
			}
			if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
			{
				fAgent.IAgent_getModuleFeedback().debug("ExtensionsBlameStackAllocator: allocating a NullBlameStack since BundleTrace was disabled");
			}
			//we were disabled
			return new NullBlameStack(); //$NON-NLS-1$
		}

		/// <summary>
		/// Only one listener is supported; a second call reports a failure through the assertion
		/// helper.
		/// </summary>
		public virtual void  addAllocatorChangeListener(IAllocatorChangeListener listener)
		{
		    lock(this)
		    {
			if (fChangeListener != null)
			{
			    com.melsabex.wilyassert.Assertion.melsabexFail("Error: only one listener currently supported");
			}
			fChangeListener = listener;
		    }
		}
		
		/// <summary> Constructor with various important references passed in.
		/// 
		/// </summary>
		/// <param name="feedback">a ref channel that.
		/// </param>
		/// <param name="localizer">a ref to the agent's localizer.
		/// 
		/// </param>
		public ExtensionsBlameStackAllocator(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ITransactionTraceListener listener, IAgent agent)
		{
			fFeedback = feedback;
			fLocalizer = localizer;
			fListener = listener;
			fChangeListener = null;
			fAgent = agent;
		}

		/// <summary>
		/// Forwards configuration changes to checkAndUpdate on the owning allocator.
		/// </summary>
		private class ExtensionStackConfigurationListener:IConfigurationListener
		{

			internal ExtensionsBlameStackAllocator parent;

			/// <summary> Configuration listener that tells us dynamically if the boundary tracing caching or
			/// cleaning parameters suddenly changed.  For now, this is a simple pull design, the configuration files
			/// changed something, now reconfigure myself.
			/// 
			/// For simplicity sake, this code will just require that a Stack rollover completes (or is held off)
			/// to give some modicum thread safety.  The alternative is writing some fairly complicated code that will
			/// be used very infrequently by our customers.
			/// 
			/// </summary>
			/// <param name="parent">the allocator to reconfigure.
			/// </param>
			public ExtensionStackConfigurationListener(ExtensionsBlameStackAllocator parent)
			{
				this.parent = parent;
			}

			public virtual void  onChange(IndexedProperties props)
			{
				parent.checkAndUpdate(props);
			}
		}
	}
	
	/// <summary>State class that drives the short out of the DependencyMap functionality
	/// if a consumer is there, it will allocate Tracing stacks for each and every new thread asking for a 
	/// trace context.   Otherwise it will allocate NullStacks and short out the functionality for 
	/// the lifetime of the agent.   Note that this will not stop the cleanup timers from being kicked off, the
	/// shortout is implemented in the API implementation (the ExtensionBlameStackAllocator).
	/// 
	/// The class packages with itself all the things required to create a new trace stack - clamping,
	/// default constructor, access to feedback, performMetricMapping instantiation and so forth.
	/// 
	/// </summary>
	public class ExtensionsTraceController : ITransactionTraceListener
	{
		/// <summary>Variables that keep track of the modules required to operate tracing stacks 
		/// 
		/// </summary>
		/// <summary> listener which will eventually get notifications of filled TracingStacks
		/// </summary>
		private com.melsabex.introscope.agent.transactiontrace.ITransactionTraceListener fListener;
		
		/// <summary> administrator which records that we're servicing a request to remote load
		/// </summary>
		private com.melsabex.introscope.agent.recording.MetricRecordingAdministrator fAdministrator;
		
		/// <summary> the underlying system heartbeat
		/// </summary>
		private com.melsabex.util.heartbeat.IntervalHeartbeat fHeartbeat;
		
		/// <summary> the feedback channel
		/// </summary>
		private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		
		/// <summary> localizer instance
		/// </summary>
		private com.melsabex.util.text.IStringLocalizer fLocalizer;
		
		/// <summary> main environment handle to the TxnA core
		/// </summary>
		private ITransactionEnvironment fTransactionEnv;
		
		/// <summary> main agent handle kept around for extension administration and other duties
		/// </summary>
		private IAgent fAgent;
		
		/// <summary> an allocator based on a pluggable strategy
		/// </summary>
		private ExtensionsBlameStackAllocator fAllocator;
		
		/// <summary> the required extension type
		/// </summary>
		private const int kCurrentBlameStackPluginVersion = 1;
		
		/// <summary>
		/// Matched against plugin names ignoring case; the first match whose entry class loads is
		/// used.
		/// </summary>
		private const string kExpectedExtensionPluginName = "MapTracingStack";
		
		private bool fWasAllocatorRegistered;
		
		/// <summary>Constructor with major modules passed in needed to register a new TracingStack allocator 
		/// with the Agent core
		/// NOTE:  Why is TransactionEnv passed in?  
		/// It allows us to more easily setup a MetricRecordingAdministrator, for example, 
		/// when the actualy TransactionEnv hasn't been set up yet, as is the case
		/// in IBM's early initialization sequence, between having the environment activated by IBM's JVM agent and the 
		/// actual registration of the Introscope Agent
		/// 
		/// </summary>
		/// <param name="listener">state reference to the agent channel on which we send notification when a TracingStack is filled
		/// (ITransactionTraceListener implementer).
		/// 
		/// </param>
		public ExtensionsTraceController(com.melsabex.introscope.agent.transactiontrace.ITransactionTraceListener listener, IAgent agent, com.melsabex.introscope.agent.recording.MetricRecordingAdministrator administrator, com.melsabex.introscope.agent.blame.ComponentTracer componentTracer, com.melsabex.util.heartbeat.IntervalHeartbeat heartbeat, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer)
		{
			fLocalizer = localizer;
			fAdministrator = administrator;
			fHeartbeat = heartbeat;
			fListener = listener;
			fFeedback = feedback;
			// The component tracer is kept as the transaction environment.
			fTransactionEnv = componentTracer;
			fAgent = agent;
			// Passes this controller as the listener, so filled stacks report here and are
			// forwarded to fListener.
			fAllocator = new ExtensionsBlameStackAllocator(feedback, localizer, this, agent);
		}
		
		public virtual ExtensionsBlameStackAllocator getBlameStackAllocator()
		{
			return fAllocator;
		}
		
		public virtual bool isTraceExtensionEnabled()
		{
			return fAllocator != null && fAllocator.isTraceExtensionEnabled();
		}
		
		/// <summary>
		/// Returns null when no plugin matches, when loading fails, or when any exception is caught
		/// and logged.
		/// </summary>
		private System.Type loadExtensionBlameStackWithPluginType(System.String pluginType)
		{
			try
			{
				ExtensionAdministrator administrator = fAgent.IAgent_getExtensionAdministrator();
				
				com.melsabex.wilyassert.Assertion.melsabexAssert(administrator != null);
				com.melsabex.util.@extension.IPlugin[] plugins = administrator.getAgentPluginsByType(pluginType);
				for (int i = 0; i < plugins.Length; i++)
				{
					if (StringGlue.equalsIgnoreCase(plugins[i].IPlugin_getName(), kExpectedExtensionPluginName))
					{
						// The entry class must meet plugin version 1 and be of type IBlameStack.
						System.Type stackType = com.melsabex.util.@extension.ExtensionUtilities.loadEntryPointClass(fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer(), plugins[i], kCurrentBlameStackPluginVersion, typeof(IBlameStack));
						if (stackType != null)
						{
							return stackType;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				fAgent.IAgent_getModuleFeedback().error("ExtensionsTraceController: unable to instantiate normalizer plugin extension " + ex.Message);
				fAgent.IAgent_getModuleFeedback().debug(ex);
			}
			return null;
		}
		
		public virtual void  registerBlameStackWithPluginType(System.String pluginType)
		{
			// Registration happens at most once; later calls only log at debug level.
			if (fWasAllocatorRegistered == false)
			{
				System.Type constructor = loadExtensionBlameStackWithPluginType(pluginType);
				
				if (constructor != null)
				{
					// The type and settings are stored before the allocator is handed to the
					// component tracer, so its first allocation already has them.
					fAllocator.registerExtensionBlameStack(constructor);
					fAgent.IAgent_getModuleFeedback().info("ExtensionsTraceController: call to register extension of plugintype " + pluginType + " succeeded ");
					fAgent.IAgent_getComponentTracer().addBlameStackAllocator(fAllocator);
					// Set only on success, so a failed lookup can be retried with another call.
					fWasAllocatorRegistered = true;
				}
				else
				{
					fAgent.IAgent_getModuleFeedback().error("ExtensionsTraceController: call to register extension of plugintype " + pluginType + " failed ");
				}
			}
			else
			{
				fAgent.IAgent_getModuleFeedback().debug("ExtensionsTraceController: registerBlameStack not registering since we already have a pre-registered allocator");
			}
		}
		
		/// <summary>Overrides method on the inner listener.  We process (tweak if needed) then pass the reference
		/// on to the agent
		/// 
		/// </summary>
		public virtual void  ITransactionTraceListener_reportTransaction(com.melsabex.introscope.spec.server.transactiontrace.TransactionComponentData root)
		{
			//receive and forward
			fListener.ITransactionTraceListener_reportTransaction(root);
		}
	}
}

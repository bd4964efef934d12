namespace com.melsabex.introscope.agent.service
{
	using System.Threading;
	using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
	using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
	using MethodGlue = com.melsabex.dotnetglue.java.lang.reflect.MethodGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using @extension = com.melsabex.introscope.agent.extension;
	using ICpuUsageReporter = com.melsabex.introscope.agent.trace.ICpuUsageReporter;
	using CpuUsageReporter = com.melsabex.introscope.agent.trace.CpuUsageReporter;
	using Assertion = com.melsabex.wilyassert.Assertion;
	using ExtensionUtilities = com.melsabex.util.extension.ExtensionUtilities;
	using IPlugin = com.melsabex.util.extension.IPlugin;
	using IExecutableItem = com.melsabex.util.task.IExecutableItem;
	using ASimpleExecutableItem = com.melsabex.util.task.ASimpleExecutableItem;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	
	/// <summary>This services is used to start all agent services.
	/// It should be used only once and created during the first phase of the
	/// agent initialization.
	/// </summary>
	/// <seealso cref="com.melsabex.util.extension.ExtensionUtilities">
	/// </seealso>
	/// <seealso cref="com.melsabex.util.PluginDescriptor">
	/// </seealso>
	/// <seealso cref="com.melsabex.introscope.agent.IAgent">
	/// </seealso>
	/// <seealso cref="com.melsabex.introscope.agent.IAgentService">
	/// </seealso>
	public sealed class ServiceAdministrator
	{
		//
		// Inner Classes
		//
		
		private sealed class ServiceInitializer : ASimpleExecutableItem
		{
			private IAgent fAgent;
			//
			// IExecutableItem support
			//
			
			private System.String fName;
			private System.String fServiceClassName;
			private ClassLoaderGlue fServiceClassLoader;
			private MapGlue fParameters;
			private System.Type fServiceClass;
			private IAgentService fService;
			
			internal ServiceInitializer(IAgent agent, System.String name, System.String className, ClassLoaderGlue classLoader, System.Type loadedClass, IAgentService loadedService, MapGlue parameters)
			{
				fAgent = agent;
				fName = name;
				fServiceClassName = className;
				fServiceClassLoader = classLoader;
				fServiceClass = loadedClass;
				fService = loadedService;
				fParameters = parameters;
			}
			
			/// <summary>
			/// Wraps an already created service; the class name stays null, so faultInService never
			/// has to load anything.
			/// </summary>
			public ServiceInitializer(IAgent agent, System.String name, IAgentService service, MapGlue parameters):this(agent, name, (System.String) null, (ClassLoaderGlue) null, (System.Type) null, service, parameters)
			{
			}
			
			/// <summary>
			/// Defers loading: the class is resolved by name and instantiated only when the item
			/// runs on the queue.
			/// </summary>
			public ServiceInitializer(IAgent agent, System.String name, System.String className, ClassLoaderGlue loader, MapGlue parameters):this(agent, name, className, loader, (System.Type) null, (IAgentService) null, parameters)
			{
			}
			
			public override void  IExecutableItem_execute()
			{
				startServiceSafe();
			}
			
			//
			// Private methods
			//
			public System.String getName()
			{
				return fName;
			}
			
			private IAgentService getService()
			{
				return fService;
			}
			
			private MapGlue getParameters()
			{
				return fParameters;
			}
			
			private IAgent getAgent()
			{
				return fAgent;
			}
			
			private System.String getServiceClassName()
			{
				return fServiceClassName;
			}
			
			private ClassLoaderGlue getServiceClassLoader()
			{
				return fServiceClassLoader;
			}
			
			private System.Type getServiceClass()
			{
				return fServiceClass;
			}
			
			private com.melsabex.util.feedback.IModuleFeedbackChannel getFeedback()
			{
				return getAgent().IAgent_getModuleFeedback();
			}
			
			private IStringLocalizer getLocalizer()
			{
				return getAgent().IAgent_getStringLocalizer();
			}
			
			public override System.String ToString()
			{
				return getName();
			}
			
			/// <summary> Loads the class, if required.
			/// 
			/// </summary>
			private void  faultInClass()
			{
				// Uses the given loader when there is one, otherwise resolves the name globally; a
				// null class name is an assertion failure.
				if (getServiceClass() == null)
				{
					Assertion.melsabexAssert(this.getServiceClassName() != null);
					if (getServiceClassLoader() != null)
					{
						fServiceClass = getServiceClassLoader().loadClass(getServiceClassName());
					}
					else
					{
						fServiceClass = ClassGlue.forName(getServiceClassName());
					}
				}
				Assertion.melsabexAssert(getServiceClass() != null);
			}
			
			private void  faultInService()
			{
				if (getService() == null)
				{
					faultInClass();
					Assertion.melsabexAssert(getServiceClass() != null);
					// Requires a public parameterless constructor on the service class.
					System.Reflection.ConstructorInfo c = ClassGlue.getConstructor(getServiceClass(), new System.Type[0]);
					fService = (IAgentService) c.Invoke(new System.Object[]{});
				}
				Assertion.melsabexAssert(getService() != null);
			}

            public bool startService()
            {
                bool started = false;

                faultInService();

                // A version mismatch is reported and the service is skipped without throwing, so
                // the caller gets false.
                if (getService().IAgentService_getServiceVersion() != kCurrentAgentServiceVersion)
                {
                    getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Service_Version_Mismatch_Error_Message", new System.String[] { getService().GetType().FullName, getName(), System.Convert.ToString(kCurrentAgentServiceVersion), System.Convert.ToString(getService().IAgentService_getServiceVersion()) }));
                }
                else
                {
                    getService().IAgentService_startService(fAgent, getParameters());
                    started = true;
                }

                return started;
            }
			
			/// <summary>
			/// Runs on the shared queue, so every exception is swallowed here to keep one failing
			/// service from stopping the queue's other items.
			/// </summary>
			private bool startServiceSafe()
			{
				bool started = false;
				try
				{
					started = startService();
				}
				catch (System.Exception e)
				{
					try
					{
						// If construction failed, no service object exists yet, so the class name
						// stands in for the type name in the message.
						System.String serviceTypeName = getService() != null ? getService().GetType().FullName : getServiceClassName();
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Service_Initialization_Error_Message", new System.String[]{serviceTypeName, getName()}));
						getFeedback().error(e);
					}
					catch (System.Exception e2)
					{
						// there's really nothing we can do, this can
						// be because of misbehaved plugins stuffing threads
						// with exception data that can only be fixed by
						// discarding the thread.
					}
				}
				return started;
			}
		}
		
		// Agent to be used for this service administrator.
		
		// Get the agent.
		private IAgent getAgent()
		{
			return fAgent;
		}
		
		private IAgent fAgent;

		// Cpu used by the agent every FREQUENCY seconds per thread
		private ICpuUsageReporter fStats = null;
		
		// Cpu reporter has been set
		private bool fStatsIsSet = false;
		private com.melsabex.util.feedback.IModuleFeedbackChannel getFeedback()
		{
			return getAgent().IAgent_getModuleFeedback();
		}
		
		private IStringLocalizer getLocalizer()
		{
			return getAgent().IAgent_getStringLocalizer();
		}
		
		/// <summary>Load all agent services as plugins from the given file system.</summary>
		public void  loadServicePlugins(IAgent agent)
		{
			@extension.ExtensionAdministrator ExtensionAdministrator = agent.IAgent_getExtensionAdministrator();

			// The agent must supply an extension administrator.
			Assertion.melsabexAssert(ExtensionAdministrator != null);
			// first load services that are run synchrously
			System.String serviceType = kServiceSyncPluginType;
			// Synchronous plugins are loaded first, so they have started before any asynchronous
			// one is even queued.
			IPlugin[] plugins = ExtensionAdministrator.getAgentPluginsByType(serviceType);
			int i;
			for (i = 0; i < plugins.Length; i++)
			{
				try
				{
					loadServicePlugin(agent, plugins[i], true);
				}
				catch (System.Threading.ThreadAbortException ex)
				{
					// Thread aborts are rethrown so the failure of one plugin does not hide a
					// shutdown of the startup thread.
					throw ex;
				}
				catch (System.Exception ex)
				{
					// another universal catch:
					// we don't want a service to
					// take down the startup thread.
					try
					{
						getAgent().IAgent_safeReportError("Exception when loading " + plugins[i].IPlugin_getName(), ex);
					}
					catch (System.Threading.ThreadInterruptedException e2)
					{
						throw e2;
					}
					catch (System.Threading.ThreadAbortException e)
					{
						throw e;
					}
					catch (System.Exception e)
					{
					}
				}
			}
			// now load services which are run asynchronously
			serviceType = kServicePluginType;
			plugins = ExtensionAdministrator.getAgentPluginsByType(serviceType);
			for (i = 0; i < plugins.Length; i++)
			{
				try
				{
					// Asynchronous plugins are only queued here; failures inside their start are
					// reported later by startServiceSafe, not by this loop.
					loadServicePlugin(agent, plugins[i], false);
				}
				catch (System.Threading.ThreadAbortException ex)
				{
					throw ex;
				}
				catch (System.Exception ex)
				{
					// another universal catch:
					// we don't want a service to
					// take down the startup thread.
					try
					{
						getAgent().IAgent_safeReportError("Exception when loading " + plugins[i].IPlugin_getName(), ex);
					}
					catch (System.Threading.ThreadInterruptedException e2)
					{
						throw e2;
					}
					catch (System.Threading.ThreadAbortException e)
					{
						throw e;
					}
					catch (System.Exception e)
					{
					}
				}
			}
			// Set even when plugins failed; if creation throws, the reporter stays unset and
			// getCpuUsageReporter returns null.
			try
			{
				// load the Cpu monitor
				ICpuUsageReporter stats = new CpuUsageReporter();
				setCpuUsageReporter(stats);
			}
			catch (System.Exception ex)
			{
				// another universal catch:
				// we don't want a service to
				// take down the startup thread.
				getAgent().IAgent_safeReportError("Exception when creating CpuUsageReporter ", ex);
			}
		}
		
		/// <summary>
		/// The service object is created here even for asynchronous plugins, only to check its
		/// version; the queued initializer builds its own instance from the class name.
		/// </summary>
		private void  loadServicePlugin(IAgent agent, IPlugin plugin, bool isServiceSynch)
		{
			// the css service, for example. Note that we don't need
			// to use the custom class loader semantics since
			// the custom class loader semantics are usually used to support
			// classfiles that are not in a standard format, while a plugin is, in
			// principal, just a jar file.
			IAgentService service = (IAgentService) com.melsabex.util.extension.ExtensionUtilities.createEntryPointClass(agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), plugin, ServiceAdministrator.kCurrentAgentServiceVersion, typeof(IAgentService));
			if (service != null)
			{
				try
				{
					int returnVersion = service.IAgentService_getServiceVersion();
					if (returnVersion == kCurrentAgentServiceVersion)
					{
                        IStringLocalizer owningPluginStringLocalizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(agent.IAgent_getStringLocalizer());
                        // The service sees an adapted agent whose string localizer comes from the
                        // plugin's owning extension, so its messages resolve against that
                        // extension's resources.
                        IAgent adapteeAgent = AgentAdapter.createAdapter(agent, owningPluginStringLocalizer);
                        MapGlue parms = plugin.IPlugin_getAttributes().newMap();
						if (isServiceSynch)
						{
							registerServiceSync(adapteeAgent, plugin.IPlugin_getName(), service, parms);
						}
						else
						{
							// Passes the class name and the extension's class loader rather than
							// the instance made above, so the service is constructed on the queue
							// thread.
							registerServiceASync(adapteeAgent, plugin.IPlugin_getName(), plugin.IPlugin_getEntryPointClassName(), plugin.IPlugin_getOwningExtension().IExtension_getClassLoader(), parms);
						}
						agent.IAgent_getModuleFeedback().verbose(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Service_Plugin_Registered_Message", new System.String[]{plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()}));
					}
					else
					{
						getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Service_Version_Mismatch_Error_Message", new System.String[]{service.GetType().FullName, plugin.IPlugin_getName(), System.Convert.ToString(kCurrentAgentServiceVersion), System.Convert.ToString(returnVersion)}));
					}
				}
				catch (System.Exception e)
				{
					getFeedback().error(getLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Service_Initialization_Error_Message", new System.String[]{service.GetType().FullName, plugin.IPlugin_getName()}));
					getFeedback().verbose(e);
				}
			}
		}
		
		/// <summary> Starts a service in a separate thread,
		/// 
		/// </summary>
		/// <param name="agent">the agent to start the service with.
		/// 
		/// </param>
		/// <param name="serviceName">the name of the service.  Used only for debugging and
		/// internationalization purposes
		/// 
		/// </param>
		/// <param name="service">the service to start.
		/// 
		/// </param>
		/// <param name="parameters">the parameters for the service.  These are separate from the
		/// parameters of the agent itself.   The agent can ask for specific key/value
		/// pairs from the running service.
		/// 
		/// </param>
		public void  registerServiceAsync(IAgent agent, System.String serviceName, IAgentService service, MapGlue parameters)
		{
			ServiceInitializer serviceInitializer = new ServiceInitializer(agent, serviceName, service, parameters);
			agent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(serviceInitializer);
		}
		
		public void  registerServiceASync(IAgent agent, System.String serviceName, System.String serviceClassName, ClassLoaderGlue loaderToUse, MapGlue parameters)
		{
			ServiceInitializer serviceInitializer = new ServiceInitializer(agent, serviceName, serviceClassName, loaderToUse, parameters);
			agent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(serviceInitializer);
		}
		
		public void  registerServiceSync(IAgent agent, System.String serviceName, IAgentService service, MapGlue parameters)
		{
			ServiceInitializer serviceInitializer = new ServiceInitializer(agent, serviceName, service, parameters);
			// Calls startService directly, not startServiceSafe, so exceptions reach the caller.
			serviceInitializer.startService();
		}
		
		public void  registerServiceSync(IAgent agent, System.String serviceName, System.String serviceClassName, ClassLoaderGlue loaderToUse, MapGlue parameters)
		{
			ServiceInitializer serviceInitializer = new ServiceInitializer(agent, serviceName, serviceClassName, loaderToUse, parameters);
			serviceInitializer.startService();
		}
		
		/// <summary>Set the service cpu reporter </summary>
		public void  setCpuUsageReporter(ICpuUsageReporter stats)
		{
			lock (this)
			{
				fStats = stats;
				fStatsIsSet = true;
			}
		}
		
		/// <summary>Gets the service cpu reporter </summary>
		public ICpuUsageReporter getCpuUsageReporter()
		{
			// The unlocked null check keeps the common, already set path free of locking.
			if (fStats == null)
			{
				lock (this)
				{
					// Throws only when a reporter was explicitly set to null; before any set, null
					// is returned instead.
					if (fStatsIsSet && fStats == null)
						throw new InformationNotAvailableException();
				}
			}
			return fStats;
		}

		public ServiceAdministrator(IAgent agent)
		{
			fAgent = agent;
		    fStats = null;
		    fStatsIsSet = false;
		}
		public const int kCurrentAgentServiceVersion = 2;
		public const System.String kServicePluginType = "service";
		public const System.String kServiceSyncPluginType = "service synch";
	} // ServiceAdministrator
}

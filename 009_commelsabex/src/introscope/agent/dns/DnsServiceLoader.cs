using System;
using System.Reflection;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using Module = com.melsabex.util.feedback.Module;
namespace com.melsabex.introscope.agent.dns
{
	/// <summary> The class that launches the appropriate implementation of IDnsService This class
	/// must be launched after the configuration manager has been initialized
	/// 
	/// </summary>
	public class DnsServiceLoader
	{
		//attributes
		private static readonly Module kModule = new Module("DnsServiceLoader");
		
		/// <summary>
		/// Passed to the executor's constructor, which ignores it.
		/// </summary>
		public const int kDnsServiceExecutor_threadPoolSize_Default = 3;
		public const System.String kDnsServiceConfigName = "introscope.agent.dns.lookup.type";
		public const System.String kDnsServiceConfigName_direct = "direct";
		public const System.String kDnsServiceConfigName_separateThread = "separateThread";
		/// <summary>
		/// Order must match the index constants below and fDnsServiceClassNames: index 0 is direct,
		/// 1 is separateThread.
		/// </summary>
		private static readonly System.String[] fValidDnsServiceTypes = new System.String[]{kDnsServiceConfigName_direct, kDnsServiceConfigName_separateThread};
		public const int kDnsServiceIndex_direct = 0;
		public const int kDnsServiceIndex_separateThread = 1;
		
		public const System.String kDnsServiceWaitInMillisecondsConfigName = "introscope.agent.dns.lookup.max.wait.in.milliseconds";
		
		/// <summary>
		/// Type names are resolved by reflection, so renaming or moving these classes requires
		/// updating the strings.
		/// </summary>
		private const System.String kDnsServiceClassName_direct = "com.melsabex.introscope.agent.dns.DnsServiceDirect";

		private const System.String kDnsServiceClassName_separateThread = "com.melsabex.introscope.agent.dns.DnsServiceExecutor";

		/// <summary>
		/// Indexed by the same service index as fValidDnsServiceTypes.
		/// </summary>
		private static readonly System.String[] fDnsServiceClassNames = new System.String[]{kDnsServiceClassName_direct, kDnsServiceClassName_separateThread};
		
		private const System.String kDnsServiceLoader_ErrorMsgPrefix = "Error while loading ";
		private const System.String kDnsServiceLoader_DebugMsgPrefix = "createDnsService ";

		/// <summary>
		/// Eagerly created singleton; all state lives on this one instance.
		/// </summary>
		private static readonly DnsServiceLoader kInstance = new DnsServiceLoader();
		
		private IAgent fAgent;
		private ConfigurationManager fConfigurationManager;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		
		//* The singular dns service object
		private IDnsService fDnsService;

		//tells you if the direct service was created because the configured one could not be created
		private bool fFallback;
		
		private DnsServiceLoader():base()
		{
		}
		
		//* Indicates whether DnsService Direct was created because of a problem with the configured DNS service
		public virtual bool isFallback()
		{
			return fFallback;
		}
		
		//* Returns the singleton objects of the DnsServiceLoader
		public static DnsServiceLoader getInstance()
		{
			return kInstance;
		}
		
		//* Returns the DnsService object. May return null
		public virtual IDnsService getDnsService()
		{
			// Null until setAgent has run with a non-null agent, and also null if creation
			// produced nothing.
			return kInstance.fDnsService;
		}
		
		//* Creates a {@link DnsService} instance. Will fall back to "direct" DNS resolution if there was a problem creating and initializing a {@link DnsService} instance.
		//* @param agent the agent we are providing DNS for
		//* @return the DnsService.
		public virtual IDnsService setAgent(IAgent agent)
		{
			// Locking the singleton makes setup happen once even when several threads call
			// setAgent.
			lock (kInstance)
			{
				// Only the first non-null agent is accepted; later calls, or calls with null,
				// return the existing service unchanged.
				if (fAgent == null && agent != null)
				{
					fAgent = agent;
					fConfigurationManager = fAgent.IAgent_getConfigurationManager();
					fFeedback = fAgent.IAgent_getModuleFeedback();
					fLocalizer = fAgent.IAgent_getStringLocalizer();
					
					if (fDnsService == null)
					{
						fDnsService = createDnsService();
					}
					return fDnsService;
				}
				else
				{
					return fDnsService;
				}
			}
		}
		
		//* Creates a {@link DnsService} instance. Will fall back to "direct" DNS resolution if there was a problem creating and initializing a {@link DnsService} instance.
		//* @return the DnsService.
		private IDnsService createDnsService()
		{
			// Defaults to separateThread (index 1) when the type key is not set.
			ConfigurationProperty configProp = new AnonymousClassEnumConfigurationProperty(this, kDnsServiceConfigName, new IntegerGlue(kDnsServiceIndex_separateThread), getValidDnsServiceTypes(), null, null, false, false, fFeedback, kModule, fLocalizer);
			// no need to add property updater ...EnumConfigurationProperty is the updater
			fConfigurationManager.add(configProp, true);
			
			// The enum property stores the index of the chosen name in fValidDnsServiceTypes, not
			// the name itself.
			int serviceIndex = ((IntegerGlue) (((EnumConfigurationProperty) configProp).getValue())).intValue();
			
			IDnsService service = createDnsService(serviceIndex, fFeedback, fAgent);

			return service;
		}

		// *
		//* @return valid DnsService types that can be specified
		private static System.String[] getValidDnsServiceTypes()
		{
			return fValidDnsServiceTypes;
		}

		//* Convience method that creates a DnsService that falls back to "direct" DNS resolution if there was a problem creating and initializing a {@link DnsService} instance.
		//* @param serviceIndex
		//* @param feedback
		//* @param agent
		//* @return the DnsService.
		private IDnsService createDnsService(int serviceIndex, IModuleFeedbackChannel feedback, IAgent agent)
		{
			IDnsService service = null;
			
			if (serviceIndex == kDnsServiceIndex_direct)
			{
				return createDnsServiceDirect(feedback, kDnsServiceLoader_ErrorMsgPrefix, kDnsServiceLoader_DebugMsgPrefix);
			}
			else if (serviceIndex == kDnsServiceIndex_separateThread)
			{
				// A failure to build the executor falls back to direct and records it in
				// fFallback; a failure to build direct has no fallback and yields null.
				service = createDnsServiceSeperateThread(agent, feedback, kDnsServiceLoader_ErrorMsgPrefix, kDnsServiceLoader_DebugMsgPrefix);
				if (service == null)
				{
					service = createDnsServiceDirect(feedback, kDnsServiceLoader_ErrorMsgPrefix, kDnsServiceLoader_DebugMsgPrefix);
					fFallback = true;
				}
				return service;
			}
			
			// An index outside the two known values produces no service.
			return null;
		}

		// Convience method that creates a {@link DnsServiceDirect} using reflection
		// @param feedback
		// @param errorString
		// @param debugString
		// @return an instance of {@link DnsServiceDirect} IFF no exceptions occurred
		internal IDnsService createDnsServiceDirect(IModuleFeedbackChannel feedback, System.String errorString, System.String debugString)
		{
			System.String serviceName;
			serviceName = fDnsServiceClassNames[kDnsServiceIndex_direct];
			return createDnsServiceGeneral(serviceName, new System.Type[]{typeof(IModuleFeedbackChannel)}, new System.Object[]{feedback}, feedback, errorString + "direct ", debugString + "direct ");
		}

		//* Convience method that creates a {@link DnsServiceExecutor} using reflection
		//* @param agent
		//* @param feedback
		//* @param errorString
		//* @param debugString
		//* @return an instance of {@link DnsServiceExecutor} IFF no exceptions occurred
		internal IDnsService createDnsServiceSeperateThread(IAgent agent, IModuleFeedbackChannel feedback, System.String errorString, System.String debugString)
		{
			System.String serviceName;
			serviceName = fDnsServiceClassNames[kDnsServiceIndex_separateThread];
			// Argument types and values must match the executor constructor exactly, or
			// getConstructor fails and the fallback is used.
			return createDnsServiceGeneral(serviceName, new System.Type[]{typeof(IAgent), typeof(IntegerGlue)}, new System.Object[]{agent, new IntegerGlue(kDnsServiceExecutor_threadPoolSize_Default)}, feedback, errorString + "seperateThread ", debugString + "seperateThread ");
		}

		//* Convience method that utilizes reflection to create an instance of IDnsService with the specified constructor parameters
		//* @param className
		//* @param constructorClassInputs
		//* @param constructorObjInputs
		//* @param feedback
		//* @param errorString
		//* @param debugString
		//* @return an instance of IDnsService
		private IDnsService createDnsServiceGeneral(System.String className, System.Type[] constructorClassInputs, System.Object[] constructorObjInputs, IModuleFeedbackChannel feedback, System.String errorString, System.String debugString)
		{
			System.Type serviceExecutorClass;
			try
			{
				serviceExecutorClass = com.melsabex.dotnetglue.java.lang.ClassGlue.forName(className);
			}
			catch (TypeLoadException e)
			{
				feedback.error(kModule, fLocalizer.IStringLocalizer_getLocalizedString(errorString + e.Message));
				feedback.debug(kModule, debugString, e);
				return null;
			}
			
			ConstructorInfo serviceExecutorConstructor = null;
			try
			{
				serviceExecutorConstructor = com.melsabex.dotnetglue.java.lang.ClassGlue.getConstructor(serviceExecutorClass, constructorClassInputs);
			}
			catch (System.Security.SecurityException e)
			{
				feedback.error(kModule, fLocalizer.IStringLocalizer_getLocalizedString(errorString + e.Message));
				feedback.debug(kModule, debugString, e);
				return null;
			}
			catch (System.MissingMethodException e)
			{
				feedback.error(kModule, fLocalizer.IStringLocalizer_getLocalizedString(errorString + e.Message));
				feedback.debug(kModule, debugString, e);
				return null;
			}
			
			// A lookup that returns null instead of throwing is also treated as failure.
			if (serviceExecutorConstructor == null)
			{
				return null;
			}
			
			try
			{
				System.Object serviceObject = null;
				// A constructor throwing, such as on a null agent, arrives as
				// TargetInvocationException and is logged, returning null.
				serviceObject = serviceExecutorConstructor.Invoke(constructorObjInputs);

				return (IDnsService) serviceObject;
			}
			catch (System.ArgumentException e)
			{
				feedback.error(kModule, fLocalizer.IStringLocalizer_getLocalizedString(errorString + e.Message));
				feedback.debug(kModule, debugString, e);
			}
			catch (System.MethodAccessException e)
			{
				feedback.error(kModule, fLocalizer.IStringLocalizer_getLocalizedString(errorString + e.Message));
				feedback.debug(kModule, debugString, e);
			}
			catch (System.UnauthorizedAccessException e)
			{
				feedback.error(kModule, fLocalizer.IStringLocalizer_getLocalizedString(errorString + e.Message));
				feedback.debug(kModule, debugString, e);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				feedback.error(kModule, fLocalizer.IStringLocalizer_getLocalizedString(errorString + e.Message));
				feedback.debug(kModule, debugString, e);
			}
			// Reached only after one of the logged construction failures.
			return null;
		}

        /// <summary>
        /// Adds nothing to the base property; the configuration manager applies updates through the
        /// base class itself.
        /// </summary>
        private class AnonymousClassEnumConfigurationProperty : EnumConfigurationProperty
        {
            private void InitBlock(DnsServiceLoader enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private DnsServiceLoader enclosingInstance;
            public DnsServiceLoader Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            // NOJ General constructor for ConfigurationParameter
            internal AnonymousClassEnumConfigurationProperty(DnsServiceLoader enclosingInstance, System.String Param1, IntegerGlue Param2, System.String[] Param3, System.String Param4, System.String Param5, bool Param6, bool Param7, IModuleFeedbackChannel Param8, Module Param9, IStringLocalizer Param10)
                : base(Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8, Param9, Param10)
            {
                InitBlock(enclosingInstance);
            }
        }
	}
}

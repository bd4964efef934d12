using System;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.appmap;

namespace com.melsabex.introscope.appmap.agent.trace {
	
	/** provides access to layer between AppMap trace engine and agent extensions */
	public abstract class AppMapCrossProcessHelper : IOwnerCrossProcessHelper {
		
		/** key for incoming data containing the caller's class name */
		public const System.String kCallerClassNameKey = "AppMapCallerClassName";
		/** key for incoming data containing the caller's method name */
		public const System.String kCallerMethodNameKey = "AppMapCallerMethodName";
		/** key for incoming data containing the type of the caller */
		public const System.String kCallerTypeKey = "AppMapCallerType";
		/** key for incoming data containing the caller's agent name/version */
		public const System.String kCallerAgentKey = "AppMapCallerAgent";
		public static readonly System.String kExternalCallerAgent = 
			com.melsabex.introscope.spec.server.appmap.KAppMapServiceConstants_Fields.kExternalCallerAgent;
		/** key for incoming data containing the caller's host name/version */
		public const System.String kCallerHostKey = "AppMapCallerHost";
		public static readonly System.String kExternalCallerHost = 
			com.melsabex.introscope.spec.server.appmap.KAppMapServiceConstants_Fields.kExternalCallerHost;
		/** key for incoming data containing the caller's environment name/version */
		public const System.String kCallerProcessKey = "AppMapCallerProcess";
		public static readonly System.String kExternalCallerProcess = 
			com.melsabex.introscope.spec.server.appmap.KAppMapServiceConstants_Fields.kExternalCallerProcess;
		/** constant for external caller class name */
		public const System.String kExternalCallerClassName = "OutsideWorld";
		/** constant for external caller method name */
		public const System.String kExternalCallerMethodName = "OutsideWorld";
		/** constant for external caller type */
		public const System.String kExternalCallerType = "External";
		
		/** helper method: retrieves the list of owners for the calling process
		 * @param data
		 * @return owner list
		 */
		public abstract com.melsabex.dotnetglue.java.util.ListGlue getCallingProcessOwners(SharedCrossProcessData data);
		/** helper method: sets the outgoing owner list for the called process
		 * @param data
		 * @param owner
		 */
		public abstract void setCalledProcessOwner(SharedCrossProcessData data, IAppMapOwner owner);
		/** helper method: sets the outgoing list of owner names for the called process
		 * @param data
		 * @param owners
		 */
		public abstract void setCalledProcessOwners(SharedCrossProcessData data, ListGlue owners);
		
		/// <summary>
		/// Maps the stack type to the incoming caller name for that key. Class-method stack types
		/// read the method-name key, and class-only stack types read the class-name key. Any other
		/// stack type gets the external caller class name without reading the cache.
		/// </summary>
		public static System.String getCallingComponentName(SharedCrossProcessData cache, IStackType stackType) {
			if (stackType.Equals(AppMapService.kStackTypeClassMethodApp) || 
				stackType.Equals(AppMapService.kStackTypeClassMethodBT)) {
				return getCallingComponentMethodName(cache);
			} else if (stackType.Equals(AppMapService.kStackTypeClassApp) ||
					stackType.Equals(AppMapService.kStackTypeClassBT)) {
				return getCallingComponentClassName(cache);
			} else {
				return kExternalCallerClassName;
			}
		}

		/// <summary>
		/// Writes the outgoing caller name under the key that matches the stack type. For stack
		/// types outside the four known ones, nothing is written, so the receiver falls back to the
		/// external caller name.
		/// </summary>
		public static void setCallingComponentName(SharedCrossProcessData cache, IStackType stackType, System.String name) {
			if (stackType.Equals(AppMapService.kStackTypeClassMethodApp) || 
				stackType.Equals(AppMapService.kStackTypeClassMethodBT)) {
				setCallingComponentMethodName(cache, name);
			} else if (stackType.Equals(AppMapService.kStackTypeClassApp) ||
					stackType.Equals(AppMapService.kStackTypeClassBT)) {
				setCallingComponentClassName(cache, name);
			}

		}
		
		/// <summary>
		/// This overload is the same as the string version but takes a parameter provider. The
		/// provider is handed to the cache as it is, instead of a fixed string.
		/// </summary>
		public static void setCallingComponentName(SharedCrossProcessData cache, IStackType stackType, CrossCorrelationStringParameterProvider name) {
			if (stackType.Equals(AppMapService.kStackTypeClassMethodApp) || 
				stackType.Equals(AppMapService.kStackTypeClassMethodBT)) {
				setCallingComponentMethodName(cache, name);
			} else if (stackType.Equals(AppMapService.kStackTypeClassApp) ||
					stackType.Equals(AppMapService.kStackTypeClassBT)) {
				setCallingComponentClassName(cache, name);
			}

		}

		/// <summary>
		/// A null cache and a missing key both give the external caller class name. The result is
		/// never null.
		/// </summary>
		private static System.String getCallingComponentClassName(SharedCrossProcessData cache) {
			if (cache != null) {
				System.String name = cache.getStringParamIn(kCallerClassNameKey);
				if (name == null) {
					name = kExternalCallerClassName;
				}
				return name;		
			} else {
				return kExternalCallerClassName;
			}
		}

		private static void setCallingComponentClassName(SharedCrossProcessData cache, System.String name) {
			if (cache != null) {
				cache.addParamOut(kCallerClassNameKey, name);
			}
		}
		
		private static void setCallingComponentClassName(SharedCrossProcessData cache, 
					CrossCorrelationStringParameterProvider name) {
			if (cache != null) {
				cache.addParamOut(kCallerClassNameKey, name);
			}
		}

		/// <summary>
		/// A missing method name falls back to the external class-name constant, not to the
		/// external method-name constant. The two constants hold the same text, so the value is the
		/// same either way.
		/// </summary>
		private static System.String getCallingComponentMethodName(SharedCrossProcessData cache) {
			if (cache != null) {
				System.String name = cache.getStringParamIn(kCallerMethodNameKey);
				if (name == null) {
					name = kExternalCallerClassName;
				}
				return name;
			} else {
				return kExternalCallerClassName;
			}
		}

		private static void setCallingComponentMethodName(SharedCrossProcessData cache, System.String name) {
			if (cache != null) {
				cache.addParamOut(kCallerMethodNameKey, name);		
			}
		}
		
		private static void setCallingComponentMethodName(SharedCrossProcessData cache, 
						CrossCorrelationStringParameterProvider name) {
			if (cache != null) {
				cache.addParamOut(kCallerMethodNameKey, name);		
			}
		}
	
		/** helper method: encapsulate the retrieval of the calling component type from the crossProcessDataCache
		 * @param cache
		 * @return component type
		 */
		
		public static System.String getCallingComponentType(SharedCrossProcessData cache) {
			// When no type came in, the caller is treated as external. A null cache gives the same
			// result.
			if (cache != null) {
				System.String typeStr =  cache.getStringParamIn(kCallerTypeKey);
				if (typeStr == null) {
					typeStr = kExternalCallerType;
				}
				return typeStr;
			}
			return kExternalCallerType;
		}

		/** helper method: encapsulate setting the outgoing hash value for calling component type
		 * @param cache
		 * @param typeStr
		 */
		
		public static void setCallingComponentType(SharedCrossProcessData cache, System.String typeStr) {
			// A null cache makes every setter do nothing, so callers do not need to guard for
			// tracing without cross-process data.
			if (cache != null) {
				cache.addParamOut(kCallerTypeKey, typeStr);
			}
		}
		
		public static void setCallingComponentType(SharedCrossProcessData cache, 
					CrossCorrelationStringParameterProvider typeStr) {
			if (cache != null) {
				cache.addParamOut(kCallerTypeKey, typeStr);
			}
		}
	
		/** helper method: encapsulate the retrieval of the calling agent's name/version from the crossProcessDataCache
		 * @param cache
		 * @return agent
		 */
		
		public static System.String getCallingAgent(SharedCrossProcessData cache) {
			// A missing agent, host or process falls back to the matching shared external-caller
			// constant. This lets the service map group unknown callers together.
			if (cache != null) {
				System.String agent =  cache.getStringParamIn(kCallerAgentKey);
				if (agent == null) {
					agent = kExternalCallerAgent;
				}
				return agent;
			}
			return kExternalCallerAgent;
		}

		/** helper method: encapsulate setting the outgoing hash value for agent's name/version
		 * @param cache
		 * @param agent
		 */
		
		public static void setCallingAgent(SharedCrossProcessData cache, System.String agent) {
			if (cache != null) {
				cache.addParamOut(kCallerAgentKey, agent);
			}
		}
	
		/** helper method: encapsulate the retrieval of the calling agent's host name/version from the crossProcessDataCache
		 * @param cache
		 * @return host
		 */
		
		public static System.String getCallingHost(SharedCrossProcessData cache) {
			if (cache != null) {
				System.String host =  cache.getStringParamIn(kCallerHostKey);
				if (host == null) {
					host = kExternalCallerHost;
				}
				return host;
			}
			return kExternalCallerHost;
		}

		/** helper method: encapsulate setting the outgoing hash value for agent's host name/version
		 * @param cache
		 * @param host
		 */
		
		public static void setCallingHost(SharedCrossProcessData cache, System.String host) {
			if (cache != null) {
				cache.addParamOut(kCallerHostKey, host);
			}
		}
	
		/** helper method: encapsulate the retrieval of the calling agent's process name/version from the crossProcessDataCache
		 * @param cache
		 * @return process
		 */
		
		public static System.String getCallingProcess(SharedCrossProcessData cache) {
			if (cache != null) {
				System.String process =  cache.getStringParamIn(kCallerProcessKey);
				if (process == null) {
					process = kExternalCallerProcess;
				}
				return process;
			}
			return kExternalCallerProcess;
		}

		/** helper method: encapsulate setting the outgoing hash value for agent's process name/version
		 * @param cache
		 * @param process
		 */
		
		public static void setCallingProcess(SharedCrossProcessData cache, System.String process) {
			if (cache != null) {
				cache.addParamOut(kCallerProcessKey, process);
			}
		}
	}
}

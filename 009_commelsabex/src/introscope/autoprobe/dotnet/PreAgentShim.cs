using System;
using System.Collections;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary>
	/// Static front of the code that the native profiler instruments. It holds one tracer shim
	/// factory per instrumented method id, and passes the dynamic instrumentation calls on to its
	/// DynamicPreAgentShim. The single instance is made on first use, once the agent is there.
	/// </summary>
	public class PreAgentShim
	{
		/// <summary>
		/// Profile keys (also read as environment variables) of the per-process agent filtering
		/// that AgentLoadingControler applies.
		/// </summary>
		public const String KAgentFilteringEnabledPropertyKey = "introscope.agent.filtering.enabled";
		public const String KAgentFilteringLoggingEnabledPropertyKey = "introscope.agent.filtering.logging.enabled";
		public const String KAgentFilteringIncludesPropertyKey = "introscope.agent.filtering.includes";
		public const String KAgentFilteringExcludesPropertyKey = "introscope.agent.filtering.excludes";

		/// <summary>
		/// The agent types whose frames lie between instrumented code and a tracer, so stack
		/// walkers can skip them.
		/// </summary>
		public static readonly Type melsabexType = typeof(PreAgentShim);
		public static readonly Type melsabexType1 = typeof(StackedTracer);
		public static readonly Type melsabexType2 = typeof(MethodTracerShim);
		public static readonly Type melsabexType3 = typeof(ParameterizedTracerShim);
		public static readonly Type melsabexType4 = typeof(DynamicPreAgentShim);
		public static readonly Type melsabexType5 = typeof(AgentShim);

		private static volatile PreAgentShim sInstance;

		/// <summary>
		/// Method id to IIndividualTracerShimFactory.
		/// </summary>
		private readonly Hashtable fTracerShimFactories;

		private readonly DynamicPreAgentShim fDynamicPreAgentShim;

		private PreAgentShim()
		{
			fTracerShimFactories = Hashtable.Synchronized(new Hashtable());
			fDynamicPreAgentShim = new DynamicPreAgentShim(this);
		}

		private static PreAgentShim getInstance()
		{
			if (sInstance == null)
			{
				lock (typeof(PreAgentShim))
				{
					if (sInstance == null)
					{
						sInstance = new PreAgentShim();
					}
				}
			}
			return sInstance;
		}

		internal IIndividualTracerShimFactory getTracerShimFactory(int id)
		{
			return (IIndividualTracerShimFactory) fTracerShimFactories[id];
		}

		internal void insertTracerShimFactory(int id, IIndividualTracerShimFactory factory)
		{
			fTracerShimFactories[id] = factory;
		}

		internal bool containsKeyForTracerShimFactory(int id)
		{
			return fTracerShimFactories.ContainsKey(id);
		}

		/// <summary>
		/// Drops every cached tracer shim factory, so each method builds its shim again from the
		/// current directives on its next call.
		/// </summary>
		public static void clearTracerShims()
		{
			PreAgentShim instance = sInstance;
			if (instance != null)
			{
				instance.fTracerShimFactories.Clear();
			}
		}

		/// <summary>
		/// True when the instrumented code registered the method, or a tracer shim factory was
		/// built for it by its metadata token.
		/// </summary>
		public static bool isTraced(MethodBase method)
		{
			PreAgentShim instance = sInstance;
			if (instance == null || method == null)
			{
				return false;
			}
			return instance.fDynamicPreAgentShim.hasEntryForMethod(method) || instance.containsKeyForTracerShimFactory(method.MetadataToken);
		}

		/// <summary>
		/// Reports a failure of tracer code; it never reaches the instrumented method.
		/// </summary>
		public static void reportException(Exception e)
		{
			AgentShim.handleError("Exception in the tracer of an instrumented method", e);
		}

		public static ThreadLocalDynamicInstrumentationHelper getDIThreadLocalHelper()
		{
			return DynamicPreAgentShim.getDIThreadLocalHelper();
		}

		public static void enableEnclosingTracerForDynamicInstrumentation(MethodInfo methodInfo)
		{
			getInstance().fDynamicPreAgentShim.enableEnclosingTracerForDynamicInstrumentation(methodInfo);
		}

		public static bool addDynamicallyInstrumentedMethod(MethodInfo instrumented, MethodInfo enclosing)
		{
			return getInstance().fDynamicPreAgentShim.addDynamicallyInstrumentedMethod(instrumented, enclosing);
		}

		public static bool uninstrumentMethod(MethodInfo instrumented, MethodInfo enclosing)
		{
			return getInstance().fDynamicPreAgentShim.uninstrumentMethod(instrumented, enclosing);
		}

		public static bool hasDynamicallyInstrumentedMethods()
		{
			return getInstance().fDynamicPreAgentShim.hasDynamicallyInstrumentedMethods();
		}

		public static DynamicallyInstrumentedMethodInfo getDynamicallyInstrumentedMethodInfo(MethodInfo methodInfo)
		{
			return getInstance().fDynamicPreAgentShim.getDynamicallyInstrumentedMethodInfo(methodInfo);
		}

		/// <summary>
		/// Null, not an empty collection, when nothing is instrumented.
		/// </summary>
		public static CollectionGlue getAllDynamicallyInstrumentedMethodInfos()
		{
			return getInstance().fDynamicPreAgentShim.getAllDynamicallyInstrumentedMethodInfos();
		}

		public static DynamicallyInstrumentedMethodInfo getInstrumentedMethodInfoById(int id)
		{
			return getInstance().fDynamicPreAgentShim.getInstrumentedMethodInfoById(id);
		}

		public static ListGlue getInstrumentedMethodInfoByLabel(string label)
		{
			return getInstance().fDynamicPreAgentShim.getInstrumentedMethodInfoByLabel(label);
		}

		public static int makeInstrumentationPermanent(DynamicallyInstrumentedMethodInfo info)
		{
			return getInstance().fDynamicPreAgentShim.makeInstrumentationPermanent(info);
		}
	}
}

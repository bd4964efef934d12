using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.autoprobe.dotnet.metadata;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary>
	/// Static front of the code that the native profiler instruments. It holds one tracer shim
	/// factory per instrumented method id, and passes the dynamic instrumentation calls on to its
	/// DynamicPreAgentShim. The single instance is made on first use, once the agent is there.
	/// An instrumented method calls initTrace on entry and, when that returns a trace level above
	/// TraceLevel.None, loadTrace, pushTrace for each argument, startTrace, and finishTrace or
	/// catchTrace on exit; these go to the innermost tracer shim of the thread's stack.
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

		/// <summary>
		/// The tracer shims of the instrumented calls running on this thread, innermost on top.
		/// </summary>
		[ThreadStatic]
		private static StackedTracer gTracerStack;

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
		/// Entry of an instrumented method: pushes a tracer shim for this call on the thread's stack
		/// and returns its trace level. The first call of an id builds the id's factory from the
		/// encoding and registers the method under the id, for dynamic instrumentation. TraceLevel.None
		/// (no shim pushed, also when tracer code fails) tells the instrumented code to make none of
		/// the other calls.
		/// </summary>
		public static int initTrace(int id, MethodInfo method, TracerEncoding encoding)
		{
			try
			{
				return getInstance().pushTracerShim(id, method, encoding);
			}
			catch (Exception e)
			{
				reportException(e);
			}
			return TraceLevel.None;
		}

		private int pushTracerShim(int id, MethodInfo method, TracerEncoding encoding)
		{
			StackedTracer tracerStack = getTracerStack();
			// Tracer code that runs instrumented code on this thread is not traced itself.
			if (tracerStack.isTracingInProgress())
			{
				return TraceLevel.None;
			}
			try
			{
				tracerStack.setTracingInProgress(true);
				IIndividualTracerShimFactory factory = getTracerShimFactory(id);
				if (factory == null)
				{
					factory = createTracerShimFactory(id, method, encoding);
					insertTracerShimFactory(id, factory);
					fDynamicPreAgentShim.addInMethodInfo2FunctionIDMap(method, id);
				}
				ITracerShim shim = factory.createTracerShim();
				// Only shims with a real trace level are pushed, so each finish or catch pops the
				// shim of its own call.
				if (shim.getTraceLevel() > TraceLevel.None)
				{
					tracerStack.push(shim);
				}
				return shim.getTraceLevel();
			}
			finally
			{
				tracerStack.setTracingInProgress(false);
			}
		}

		/// <summary>
		/// The shim family the encoding calls for: none for an encoding that names no tracer,
		/// parameterized for a parameterized encoding, and the async kind for a method that returns
		/// a Task, which finishes its trace when the task ends.
		/// </summary>
		private IIndividualTracerShimFactory createTracerShimFactory(int id, MethodInfo method, TracerEncoding encoding)
		{
			if (encoding == null || String.IsNullOrEmpty(encoding.getEncoding()))
			{
				return new EmptyTracerShim();
			}
			IModeledMethod mm = ReflectedModeledMethod.getModeledMethod(method);
			string classname = mm.getModeledClass().getClassName().getContainerAndPackageAndNameString();
			IMethodSignature signature = mm.getMethodName().getSignature();
			ProbeIdentification pi = new ProbeIdentification(classname, mm.getMethodName().getNameString(), signature.getSignatureString(), classname);
			IAgent agent = fDynamicPreAgentShim.fAgent;
			bool async = typeof(Task).IsAssignableFrom(method.ReturnType);
			if (encoding.isParameterized())
			{
				return async ? new AsyncParameterizedTracerShim(agent, id, pi, encoding.getEncoding(), signature) : new ParameterizedTracerShim(agent, id, pi, encoding.getEncoding(), signature, method);
			}
			return async ? new AsyncMethodTracerShim(agent, id, pi, encoding.getEncoding()) : new MethodTracerShim(agent, id, pi, encoding.getEncoding(), method);
		}

		private static StackedTracer getTracerStack()
		{
			if (gTracerStack == null)
			{
				gTracerStack = new StackedTracer();
			}
			return gTracerStack;
		}

		public static void loadTrace()
		{
			getTracerStack().loadTrace();
		}

		public static void loadTrace(object calledObject)
		{
			getTracerStack().loadTrace(calledObject);
		}

		/// <summary>
		/// The argument at index, for a parameterized tracer.
		/// </summary>
		public static void pushTrace(int index, object param)
		{
			getTracerStack().pushTrace(index, param);
		}

		public static void startTrace()
		{
			getTracerStack().startTrace();
		}

		public static void finishTrace()
		{
			getTracerStack().finishTrace();
		}

		public static void finishTrace(object returnValue)
		{
			getTracerStack().finishTrace(returnValue);
		}

		public static void catchTrace(Exception exception)
		{
			getTracerStack().catchTrace(exception);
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

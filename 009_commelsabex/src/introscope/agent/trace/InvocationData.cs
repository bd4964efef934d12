using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.sustainability;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.classfile;
using IIntelligentInstrumentationTracerHelper = com.melsabex.agent.main.IIntelligentInstrumentationTracerHelper;
using GUIDGenerator = com.melsabex.introscope.spec.server.transactiontrace.GUIDGenerator;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// The data of one traced call, and the method tracer that instrumented code drives.
	/// <para>
	/// The agent builds one per call of a probed method (TracerAdministrator, ProbeInformation)
	/// and hands it out as the IMethodTracer / IParameterizedMethodTracer of the call. On
	/// start it allocates one tracer from each tracer factory of the probe and starts them in
	/// order; on finish it finishes them in reverse order and releases them. Between the two,
	/// every tracer gets this object: the traced instance, the parameters, the return value or
	/// thrown exception, the wall clock and CPU times, per-tracer slots (component name,
	/// transaction cursors, counters) and a free map for tracer-to-tracer data.
	/// </para>
	/// <para>
	/// On each thread the started and not yet finished invocations form a stack: getParent()
	/// is the invocation that was current when this one started.
	/// </para>
	/// </summary>
	public class InvocationData : IParameterizedMethodTracer, IStackElement, IComponentParameterCallback
	{
		/// <summary>Longest string that limitSize lets through into a trace or an error.</summary>
		public const int kMaxStringLength = 4096;

		private const long kNotSet = -1;

		/// <summary>The invocation that is current on each thread (the top of its stack).</summary>
		private static readonly InvocationDataThreadLocal sCurrentInvocationData = new InvocationDataThreadLocal();

		/// <summary>Transaction caches used in old mode: none is collected there.</summary>
		private static readonly ITransactionCacheProviderFactory sOldModeCacheProviderFactory = new TransactionCacheProviderFactory();

		private static readonly ITransactionCacheProvider sVirtualStackCursor = new VirtualStackCursor();

		private readonly IAgent fAgent;
		private readonly ProbeInformation fProbeInformation;
		private readonly ITracerFactory[] fTracerFactories;
		private readonly IWallClockDelegate fClockDelegate;
		private readonly bool fCached;

		private object fInvocationObject;
		private MethodBase fCalledMethod;

		private ITracer[] fTracers;
		private string[] fComponentNames;
		private ITransactionElement[] fStartCursors;
		private int[] fStartInstancePositions;
		private int[] fTransactionStatus;
		private int[] fAppMapTransactionalStates;
		private IIntegerFluctuatingCounterDataAccumulator[] fCounters;
		private IIntegerFluctuatingCounterDataAccumulator fConcurrentInvocationCounter;

		private object[] fParameters;
		private bool fReturnsValue;
		private object fReturnValue;
		private bool fHasReturnValue;
		private Exception fThrownException;
		private bool fHasThrownException;

		private long fWallClockStartTime = kNotSet;
		private long fWallClockFinishTime = kNotSet;
		private long fWallClockStartTimeNanos = kNotSet;
		private long fWallClockFinishTimeNanos = kNotSet;
		private long fCPUStartTime = kNotSet;
		private long fCPUFinishTime = kNotSet;
		private long fCPUStartTimeNanos = kNotSet;
		private long fCPUFinishTimeNanos = kNotSet;

		private HashMapGlue fMap;
		private ArrayListGlue fParameterCallbacks;
		private object fSyncStorage;
		private object fASPRequest;
		private MapGlue fASPParameterMap;

		private IStackElement fParent;
		private ThreadGlue fMyThread;
		private IBlameStack fBlameStack;
		private ITransactionCacheProvider fVirtualCursor;
		private bool fOldMode;
		private bool fHasSandwich;
		private bool fContainsFrontendTracer;
		private ITransactionElement fCursor;
		private ITransactionElement fLastFrontendCursor;
		private ITransactionElement fStartTransactionElement;
		private bool fStartsTransaction;
		private bool fTransactionStartPending;
		private ArrayListGlue fAppMapSocketCursors;
		private bool fHasNewCursor;
		private int fSamplingTracer = -1;
		private bool fStalled;
		private bool fFinished;
		private bool fStarted;

		private ISustainabilityServiceTrace fSustainabilityTrace;
		private IIntelligentInstrumentationTracerHelper fIntelligentInstrumentationService;
		private int fProbeHashCode;
		private IMethodTracer fIntelligentInstrumentationTracer;

		/// <summary>
		/// Data for one call of the probe described by probeInfo.
		/// </summary>
		/// <param name="tracedObject">the instance the probed method runs on (null for statics)</param>
		/// <param name="cached">true when this data is kept for reuse by a tracer factory
		/// (ICacheableInvocationDataTracerFactory); the tracer entry points build a fresh one per call</param>
		public InvocationData(IAgent agent, ProbeInformation probeInfo, object tracedObject, bool cached) : this(agent, probeInfo, tracedObject, cached, null)
		{
		}

		/// <summary>
		/// As above; the wall clock times come from clockDelegate (calls timed outside the agent).
		/// </summary>
		public InvocationData(IAgent agent, ProbeInformation probeInfo, object tracedObject, bool cached, IWallClockDelegate clockDelegate)
		{
			fAgent = agent;
			fProbeInformation = probeInfo;
			fInvocationObject = tracedObject;
			fCached = cached;
			fClockDelegate = clockDelegate;
			ITracerFactory[] factories = probeInfo == null ? null : probeInfo.getTracerFactories();
			fTracerFactories = factories == null ? new ITracerFactory[0] : factories;
			int n = fTracerFactories.Length;
			fTracers = new ITracer[n];
			fComponentNames = new string[n];
			fStartCursors = new ITransactionElement[n];
			fStartInstancePositions = new int[n];
			fTransactionStatus = new int[n];
			fAppMapTransactionalStates = new int[n];
			fCounters = new IIntegerFluctuatingCounterDataAccumulator[n];
			fVirtualCursor = sOldModeCacheProviderFactory.getProvider();
		}

		//--
		// Set-up by the agent
		//--

		/// <summary>
		/// Chooses where the transaction state of this call lives: in old mode no transaction is
		/// collected, otherwise it is the thread's virtual stack.
		/// </summary>
		public virtual void initializeForTransactionElements(bool isOldMode, bool hasSandwich)
		{
			fOldMode = isOldMode;
			fHasSandwich = hasSandwich;
			fVirtualCursor = isOldMode ? sOldModeCacheProviderFactory.getProvider() : sVirtualStackCursor;
		}

		public virtual void setContainsFrontendTracer(bool containsFrontendTracer)
		{
			fContainsFrontendTracer = containsFrontendTracer;
		}

		/// <summary>Sizes the parameter slots after the probed method's signature.</summary>
		public virtual void allocateSpaceForParameters(IMethodSignature signature)
		{
			fParameters = new object[signature == null ? 0 : signature.getParameterCount()];
			allocateSpaceForReturnValue(signature);
		}

		/// <summary>Notes whether the probed method returns a value at all.</summary>
		public virtual void allocateSpaceForReturnValue(IMethodSignature signature)
		{
			fReturnsValue = signature != null && signature.getReturnSlotSignature() != null && !signature.getReturnSlotSignature().isVoid();
		}

		/// <summary>The overhead of this call is measured into sustainabilityTrace.</summary>
		public virtual void setSustainabilityTrace(ISustainabilityServiceTrace sustainabilityTrace)
		{
			fSustainabilityTrace = sustainabilityTrace;
			if (sustainabilityTrace != null)
			{
				sustainabilityTrace.setProbeInfo(fProbeInformation);
			}
		}

		/// <summary>Deep instrumentation: the helper's tracer for this call runs inside it.</summary>
		public virtual void setIntelligentInstrumentationService(IIntelligentInstrumentationTracerHelper service, int probeHashCode)
		{
			fIntelligentInstrumentationService = service;
			fProbeHashCode = probeHashCode;
		}

		//--
		// IMethodTracer
		//--

		/// <summary>
		/// Pushes this call on the thread's stack and starts one tracer of each factory, in the
		/// probe's order. A factory that is shut off, or whose reentrancy level says this call is
		/// nested in one it already traces, gets no tracer for this call.
		/// </summary>
		public virtual void IMethodTracer_startTrace()
		{
			if (fStarted)
			{
				return;
			}
			fStarted = true;
			fParent = (IStackElement) sCurrentInvocationData.getValue();
			sCurrentInvocationData.setValue(this);
			if (fClockDelegate != null)
			{
				fWallClockStartTime = fClockDelegate.getStartTime();
			}
			if (fIntelligentInstrumentationService != null)
			{
				fIntelligentInstrumentationTracer = fIntelligentInstrumentationService.getIntelligentInstrumentationTracer(this);
			}
			for (int i = 0; i < fTracerFactories.Length; i++)
			{
				ITracerFactory factory = fTracerFactories[i];
				try
				{
					if (factory == null || factory.ITracerFactory_isShutoff() || isReentrant(factory))
					{
						continue;
					}
					ITracer tracer = factory.ITracerFactory_allocateTracer(i, this);
					fTracers[i] = tracer;
					if (tracer != null)
					{
						tracer.ITracer_startTrace(i, this);
					}
				}
				catch (System.Threading.ThreadAbortException)
				{
					throw;
				}
				catch (Exception e)
				{
					reportTracerFailure(e);
				}
			}
			if (fIntelligentInstrumentationTracer != null)
			{
				fIntelligentInstrumentationTracer.IMethodTracer_startTrace();
			}
			if (fSustainabilityTrace != null)
			{
				fSustainabilityTrace.endStartTrace();
			}
		}

		/// <summary>
		/// Takes the finish time, finishes the started tracers in reverse order, releases them to
		/// their factories and pops this call from the thread's stack.
		/// </summary>
		public virtual void IMethodTracer_finishTrace()
		{
			if (!fStarted || fFinished)
			{
				return;
			}
			if (fSustainabilityTrace != null)
			{
				fSustainabilityTrace.startEndTrace();
			}
			try
			{
				if (fClockDelegate != null)
				{
					fWallClockFinishTime = fClockDelegate.getFinishTime();
				}
				else
				{
					fWallClockFinishTime = SystemGlue.currentTimeMillis();
				}
				if (fIntelligentInstrumentationTracer != null)
				{
					fIntelligentInstrumentationTracer.IMethodTracer_finishTrace();
				}
				for (int i = fTracers.Length - 1; i >= 0; i--)
				{
					ITracer tracer = fTracers[i];
					if (tracer == null)
					{
						continue;
					}
					try
					{
						tracer.ITracer_finishTrace(i, this);
						fTracerFactories[i].ITracerFactory_releaseTracer(i, tracer);
					}
					catch (System.Threading.ThreadAbortException)
					{
						throw;
					}
					catch (Exception e)
					{
						reportTracerFailure(e);
					}
				}
			}
			finally
			{
				fFinished = true;
				if (sCurrentInvocationData.getValue() == this)
				{
					sCurrentInvocationData.setValue(fParent);
				}
				endTransactionIfOutermost();
				if (fSustainabilityTrace != null)
				{
					fSustainabilityTrace.endEndTrace();
				}
			}
		}

		/// <summary>
		/// Outside old mode, the outermost traced call of a thread ends its transaction: unless a
		/// tracer of this call already ended it in the transaction structure, the structure's end
		/// triggers run here (its listeners drop the thread's cross-process data).
		/// </summary>
		private void endTransactionIfOutermost()
		{
			if (fOldMode || fParent != null || !fContainsFrontendTracer)
			{
				return;
			}
			for (int i = 0; i < fTransactionStatus.Length; i++)
			{
				if (fTransactionStatus[i] == 2)
				{
					return;
				}
			}
			com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionStructure structure = com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionStructure.getInstance();
			structure.preEndTransactionTrigger(this);
			structure.postEndTransactionTrigger(this);
		}

		public virtual void IMethodTracer_setCalledMethod(MethodBase m)
		{
			fCalledMethod = m;
		}

		/// <summary>Replaces the traced instance (a constructor's new object, a value type's final value).</summary>
		public virtual void IMethodTracer_setInvocationObject(object o)
		{
			fInvocationObject = o;
		}

		public virtual void IMethodTracer_setReturnValue(object value)
		{
			fReturnValue = value;
			fHasReturnValue = true;
		}

		public virtual void IMethodTracer_setThrownException(object exception)
		{
			fThrownException = exception as Exception;
			fHasThrownException = exception != null;
		}

		//--
		// IParameterizedMethodTracer
		//--

		public virtual void IParameterizedMethodTracer_setParameter(int index, sbyte value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, byte value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, ushort value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, char value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, uint value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, double value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, float value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, int value) { setParameter(index, new IntegerGlue(value)); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, long value) { setParameter(index, new LongGlue(value)); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, ulong value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, short value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, bool value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setParameter(int index, object value) { setParameter(index, value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(sbyte value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(byte value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(ushort value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(char value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(uint value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(double value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(float value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(int value) { IMethodTracer_setReturnValue(new IntegerGlue(value)); }
		public virtual void IParameterizedMethodTracer_setReturnValue(long value) { IMethodTracer_setReturnValue(new LongGlue(value)); }
		public virtual void IParameterizedMethodTracer_setReturnValue(ulong value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(short value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(bool value) { IMethodTracer_setReturnValue(value); }
		public virtual void IParameterizedMethodTracer_setReturnValue(object value) { IMethodTracer_setReturnValue(value); }

		public virtual void IParameterizedMethodTracer_setThrownException(object exception)
		{
			IMethodTracer_setThrownException(exception);
		}

		/// <summary>Stores the argument at index (zero-based), growing the slots if the signature was not known.</summary>
		private void setParameter(int index, object value)
		{
			if (fParameters == null || index >= fParameters.Length)
			{
				object[] grown = new object[index + 1];
				if (fParameters != null)
				{
					Array.Copy(fParameters, grown, fParameters.Length);
				}
				fParameters = grown;
			}
			fParameters[index] = value;
		}

		//--
		// What the call is
		//--

		public virtual IAgent getAgent()
		{
			return fAgent;
		}

		public virtual ProbeInformation getProbeInformation()
		{
			return fProbeInformation;
		}

		public virtual object getInvocationObject()
		{
			return fInvocationObject;
		}

		public virtual MethodBase getCalledMethod()
		{
			return fCalledMethod;
		}

		/// <summary>True when the call came through a parameterized tracer, so the arguments are known.</summary>
		public virtual bool hasInvocationParametersAvailable()
		{
			return fParameters != null;
		}

		public virtual int getInvocationParameterCount()
		{
			return fParameters == null ? 0 : fParameters.Length;
		}

		/// <summary>The argument at index (zero-based), or null when it is not known.</summary>
		public virtual object getInvocationParameterAsObject(int index)
		{
			if (fParameters == null || index < 0 || index >= fParameters.Length)
			{
				return null;
			}
			return fParameters[index];
		}

		/// <summary>True once the call returned a value (set before finish).</summary>
		public virtual bool hasMethodResultAvailable()
		{
			return fHasReturnValue;
		}

		public virtual object getInvocationReturnValueAsObject()
		{
			return fReturnValue;
		}

		public virtual bool hasInvocationThrownException()
		{
			return fHasThrownException;
		}

		public virtual Exception getInvocationThrownException()
		{
			return fThrownException;
		}

		/// <summary>
		/// Replaces each "{n}" of value by the string of argument n (zero-based); a placeholder
		/// whose argument is not known stays as it is.
		/// </summary>
		public virtual string formatWithParameters(string value)
		{
			if (value == null || value.IndexOf('{') < 0)
			{
				return value;
			}
			System.Text.StringBuilder result = new System.Text.StringBuilder(value.Length + 16);
			int i = 0;
			while (i < value.Length)
			{
				char c = value[i];
				if (c == '{')
				{
					int close = value.IndexOf('}', i + 1);
					int index;
					if (close > i + 1 && int.TryParse(value.Substring(i + 1, close - i - 1), out index) && index >= 0 && index < getInvocationParameterCount())
					{
						object parameter = fParameters[index];
						result.Append(parameter == null ? "null" : parameter.ToString());
						i = close + 1;
						continue;
					}
				}
				result.Append(c);
				i++;
			}
			return result.ToString();
		}

		/// <summary>Cuts text to kMaxStringLength characters; null stays null.</summary>
		public static string limitSize(string text)
		{
			if (text == null || text.Length <= kMaxStringLength)
			{
				return text;
			}
			return text.Substring(0, kMaxStringLength);
		}

		//--
		// Tracers of this call
		//--

		/// <summary>True when factory is one of this probe's tracer factories.</summary>
		public virtual bool hasTracerFactory(ITracerFactory factory)
		{
			for (int i = 0; i < fTracerFactories.Length; i++)
			{
				if (fTracerFactories[i] == factory)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>True when one of this probe's tracer factories is a type.</summary>
		public virtual bool hasTraceFactoryClass(Type type)
		{
			for (int i = 0; i < fTracerFactories.Length; i++)
			{
				if (fTracerFactories[i] != null && type.IsInstanceOfType(fTracerFactories[i]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The tracers started for this call that are a type (all of them for null), each at its
		/// tracer index (callers pass the index on, e.g. to getComponentNameAt); other slots are null.
		/// </summary>
		public virtual ITracer[] getTracersByType(Type type)
		{
			ITracer[] found = new ITracer[fTracers.Length];
			for (int i = 0; i < fTracers.Length; i++)
			{
				if (fTracers[i] != null && (type == null || type.IsInstanceOfType(fTracers[i])))
				{
					found[i] = fTracers[i];
				}
			}
			return found;
		}

		/// <summary>
		/// A factory at kInstance level traces the same instance once per thread stack, one at
		/// kMethodName level the same probe once; nested calls get no tracer from it.
		/// </summary>
		private bool isReentrant(ITracerFactory factory)
		{
			ReentrancyLevel level = factory.ITracerFactory_getReentrancyLevel();
			if (level == null || level == ReentrancyLevel.kNone)
			{
				return false;
			}
			for (InvocationData p = getAppMapParent(); p != null; p = p.getAppMapParent())
			{
				if (p.hasTracerFactory(factory) && (level == ReentrancyLevel.kMethodName || p.fInvocationObject == fInvocationObject))
				{
					return true;
				}
			}
			return false;
		}

		private void reportTracerFailure(Exception e)
		{
			if (fAgent != null)
			{
				fAgent.IAgent_getModuleFeedback().debug(e);
			}
		}

		public virtual string getComponentNameAt(int tracerIndex)
		{
			return fComponentNames[tracerIndex];
		}

		public virtual void setComponentNameAt(string componentName, int tracerIndex)
		{
			fComponentNames[tracerIndex] = componentName;
		}

		/// <summary>The first component name a tracer of this call set.</summary>
		public virtual string getComponentName()
		{
			for (int i = 0; i < fComponentNames.Length; i++)
			{
				if (fComponentNames[i] != null)
				{
					return fComponentNames[i];
				}
			}
			return null;
		}

		public virtual IIntegerFluctuatingCounterDataAccumulator getCounterAt(int tracerIndex)
		{
			return fCounters[tracerIndex];
		}

		public virtual void setCounterAt(IIntegerFluctuatingCounterDataAccumulator counter, int tracerIndex)
		{
			fCounters[tracerIndex] = counter;
		}

		/// <summary>Keeps the concurrent-invocation counter of this call; false when one is kept already.</summary>
		public virtual bool storeConcurrentInovocationCounter(IIntegerFluctuatingCounterDataAccumulator counter)
		{
			if (fConcurrentInvocationCounter != null)
			{
				return false;
			}
			fConcurrentInvocationCounter = counter;
			return true;
		}

		public virtual IIntegerFluctuatingCounterDataAccumulator retrieveConcurrentInvocationCounter()
		{
			return fConcurrentInvocationCounter;
		}

		public virtual int getAppMapTransactionalStateAt(int tracerIndex)
		{
			return fAppMapTransactionalStates[tracerIndex];
		}

		public virtual void setAppMapTransactionalStateAt(int state, int tracerIndex)
		{
			fAppMapTransactionalStates[tracerIndex] = state;
		}

		/// <summary>Makes tracerIndex the sampling tracer of this call; false when another one is already.</summary>
		public virtual bool setSamplingTracer(int tracerIndex)
		{
			if (fSamplingTracer >= 0)
			{
				return false;
			}
			fSamplingTracer = tracerIndex;
			return true;
		}

		/// <summary>
		/// The id of this call on the deep-instrumentation stack, -1 when deep instrumentation
		/// does not follow it.
		/// </summary>
		public virtual int getInvocationId()
		{
			IIntelligentInstrumentationStackElement element = fIntelligentInstrumentationTracer as IIntelligentInstrumentationStackElement;
			return element == null ? -1 : element.getInvocationId();
		}

		/// <summary>The sampling tracer's index, -1 when none.</summary>
		public virtual int getSamplingTracer()
		{
			return fSamplingTracer;
		}

		//--
		// Free data shared by the tracers of this call
		//--

		public virtual object put(string name, object value_Renamed)
		{
			if (fMap == null)
			{
				fMap = new HashMapGlue(8);
			}
			return fMap.put(name, value_Renamed);
		}

		public virtual object get_Renamed(string name)
		{
			return fMap == null ? null : fMap.getValue(name);
		}

		public virtual object get(string name)
		{
			return get_Renamed(name);
		}

		public virtual object getSyncStorage()
		{
			return fSyncStorage;
		}

		public virtual void setSyncStorage(object storage)
		{
			fSyncStorage = storage;
		}

		/// <summary>Marks the call as an ASP.NET request: request and its parameter map.</summary>
		public virtual void setASPSupport(object httpRequest, MapGlue parameterMap)
		{
			fASPRequest = httpRequest;
			fASPParameterMap = parameterMap;
		}

		public virtual bool hasASPSupport()
		{
			return fASPRequest != null;
		}

		public virtual MapGlue getASPParameterMap()
		{
			return fASPParameterMap;
		}

		/// <summary>The request parameters (the ASP.NET map; the Java agent's servlet map).</summary>
		public virtual MapGlue getServletParameterMap()
		{
			return fASPParameterMap;
		}

		//--
		// Parameters for transaction traces
		//--

		/// <summary>The callback adds its parameters whenever the parameters of this call are gathered.</summary>
		public virtual void setParameterCallback(IInvocationDataParameterCallback invocationDataCallback)
		{
			if (fParameterCallbacks == null)
			{
				fParameterCallbacks = new ArrayListGlue(2);
			}
			if (!fParameterCallbacks.contains(invocationDataCallback))
			{
				fParameterCallbacks.add(invocationDataCallback);
			}
		}

		public virtual bool isParameterCallbackInitialized()
		{
			return fParameterCallbacks != null && fParameterCallbacks.size() > 0;
		}

		public virtual void addParameterCallbacks(MapGlue parameters)
		{
			getParameterCallbacks(parameters);
		}

		/// <summary>Lets every callback add to parameters; an enhanced callback may hand back another map.</summary>
		public virtual MapGlue getParameterCallbacks(MapGlue parameters)
		{
			if (fParameterCallbacks == null)
			{
				return parameters;
			}
			for (int i = 0; i < fParameterCallbacks.size(); i++)
			{
				object callback = fParameterCallbacks.getValue(i);
				IEnhancedInvocationDataParameterCallback enhanced = callback as IEnhancedInvocationDataParameterCallback;
				if (enhanced != null)
				{
					parameters = enhanced.IInvocationDataParameterCallback_addParametersAndReturnMap(this, parameters);
				}
				else
				{
					((IInvocationDataParameterCallback) callback).IInvocationDataParameterCallback_addParameters(this, parameters);
				}
			}
			return parameters;
		}

		public virtual void IComponentParameterCallback_addParameters(MapGlue parameters)
		{
			addParameterCallbacks(parameters);
		}

		//--
		// Times
		//--

		/// <summary>Takes the start time of the call once (the first tracer that asks) and returns it.</summary>
		public virtual long storeWallClockStartTime()
		{
			if (fWallClockStartTime == kNotSet)
			{
				fWallClockStartTime = fClockDelegate != null ? fClockDelegate.getStartTime() : SystemGlue.currentTimeMillis();
			}
			return fWallClockStartTime;
		}

		public virtual void setWallClockStartTime(long startTime)
		{
			fWallClockStartTime = startTime;
		}

		public virtual long getWallClockStartTime()
		{
			return fWallClockStartTime;
		}

		public virtual long getWallClockFinishTime()
		{
			return fWallClockFinishTime;
		}

		/// <summary>Milliseconds from start to finish; 0 until both are known.</summary>
		public virtual long getWallClockElapsedTime()
		{
			if (fWallClockStartTime == kNotSet || fWallClockFinishTime == kNotSet)
			{
				return 0;
			}
			return fWallClockFinishTime - fWallClockStartTime;
		}

		public virtual int getWallClockElapsedTimeAsInt()
		{
			long elapsed = getWallClockElapsedTime();
			return elapsed > int.MaxValue ? int.MaxValue : (int) elapsed;
		}

		public virtual void setWallClockStartTimeNanos(long startTimeNanos)
		{
			fWallClockStartTimeNanos = startTimeNanos;
		}

		public virtual void setWallClockFinishTimeNanos(long finishTimeNanos)
		{
			fWallClockFinishTimeNanos = finishTimeNanos;
		}

		public virtual long getWallClockElapsedTimeNanos()
		{
			if (fWallClockStartTimeNanos == kNotSet || fWallClockFinishTimeNanos == kNotSet)
			{
				return 0;
			}
			return fWallClockFinishTimeNanos - fWallClockStartTimeNanos;
		}

		/// <summary>CPU time of the thread at start, -1 until a tracer sets it.</summary>
		public virtual long getCPUStartTime()
		{
			return fCPUStartTime;
		}

		public virtual void setCPUStartTime(long cpuTime)
		{
			fCPUStartTime = cpuTime;
		}

		public virtual long getCPUFinishTime()
		{
			return fCPUFinishTime;
		}

		public virtual void setCPUFinishTime(long cpuTime)
		{
			fCPUFinishTime = cpuTime;
		}

		public virtual long getCPUStartTimeNanos()
		{
			return fCPUStartTimeNanos;
		}

		public virtual void setCPUStartTimeNanos(long cpuTimeNanos)
		{
			fCPUStartTimeNanos = cpuTimeNanos;
		}

		public virtual long getCPUFinishTimeNanos()
		{
			return fCPUFinishTimeNanos;
		}

		public virtual void setCPUFinishTimeNanos(long cpuTimeNanos)
		{
			fCPUFinishTimeNanos = cpuTimeNanos;
		}

		//--
		// Thread stack, blame stack, cross-process data
		//--

		public virtual IStackElement getParent()
		{
			return fParent;
		}

		/// <summary>The nearest enclosing traced call on this thread.</summary>
		public virtual InvocationData getAppMapParent()
		{
			IStackElement p = fParent;
			while (p != null && !(p is InvocationData))
			{
				p = p.getParent();
			}
			return (InvocationData) p;
		}

		public virtual ThreadGlue getMyThread()
		{
			return fMyThread;
		}

		public virtual void setMyThread(ThreadGlue thread)
		{
			fMyThread = thread;
		}

		/// <summary>The thread's blame stack, fetched once per call (created when asked for and allowed).</summary>
		public virtual IBlameStack getStack(ComponentTracer componentTracer, bool createIfNecessary)
		{
			if (fBlameStack == null)
			{
				fBlameStack = componentTracer.getCurrentThreadStack(createIfNecessary);
			}
			return fBlameStack;
		}

		/// <summary>The thread's cross-process correlation data.</summary>
		public virtual SharedCrossProcessData getSharedCrossProcessData()
		{
			return fAgent.IAgent_getComponentTracer().getCrossProcessDataCache();
		}

		/// <summary>Makes the thread's cross-process correlation data exist before tracers write to it.</summary>
		public virtual void ensureCrossProcessCache()
		{
			getSharedCrossProcessData();
		}

		/// <summary>The nearest enclosing call's tracer that provides cross-correlation parameters.</summary>
		public virtual CrossCorrelationStringParameterProvider getCrossProcessStringParentProvider()
		{
			for (InvocationData p = getAppMapParent(); p != null; p = p.getAppMapParent())
			{
				for (int i = 0; i < p.fTracers.Length; i++)
				{
					CrossCorrelationStringParameterProvider provider = p.fTracers[i] as CrossCorrelationStringParameterProvider;
					if (provider != null)
					{
						return provider;
					}
				}
			}
			return null;
		}

		/// <summary>A new transaction trace id.</summary>
		public virtual string GenerateNewTraceId()
		{
			return GUIDGenerator.getInstance().generateKey();
		}

		public virtual void setStalled()
		{
			fStalled = true;
		}

		public virtual bool isStalled()
		{
			return fStalled;
		}

		public virtual void unsetStalled()
		{
			fStalled = false;
		}

		public virtual void setFinished(bool finished)
		{
			fFinished = finished;
		}

		public virtual bool isFinished()
		{
			return fFinished;
		}

		//--
		// Transaction structure
		//--

		/// <summary>Where this call's transaction state lives (the thread's virtual stack outside old mode).</summary>
		public virtual ITransactionCacheProvider getVirtualCursor()
		{
			return fVirtualCursor;
		}

		private ITransactionCache getTransactionCache()
		{
			return fVirtualCursor.getCurrentCache();
		}

		public virtual ITransactionElement getCursor()
		{
			return fCursor;
		}

		public virtual void setCursor(ITransactionElement cursor)
		{
			fCursor = cursor;
		}

		public virtual int getStartCursorsCount()
		{
			return fStartCursors.Length;
		}

		public virtual ITransactionElement getStartCursorAt(int j)
		{
			return fStartCursors[j];
		}

		public virtual void setStartCursorAt(ITransactionElement cursor, int tracerIndex)
		{
			fStartCursors[tracerIndex] = cursor;
		}

		/// <summary>The start cursors the tracers of this call set, in probe order.</summary>
		public virtual IteratorGlue getStartCursorsIterator()
		{
			ArrayListGlue cursors = new ArrayListGlue(fStartCursors.Length);
			for (int i = 0; i < fStartCursors.Length; i++)
			{
				if (fStartCursors[i] != null)
				{
					cursors.add(fStartCursors[i]);
				}
			}
			return cursors.iterator();
		}

		public virtual void setStartInstancePositionAt(int position, int tracerIndex)
		{
			fStartInstancePositions[tracerIndex] = position;
		}

		public virtual int getStartInstancePositionAt(int tracerIndex)
		{
			return fStartInstancePositions[tracerIndex];
		}

		/// <summary>This call starts a transaction (the transaction structure tells it so on submit).</summary>
		public virtual void markStartTransaction()
		{
			fStartsTransaction = true;
			fTransactionStartPending = true;
		}

		public virtual bool hasFrontBoundary()
		{
			return fStartsTransaction;
		}

		/// <summary>
		/// The tracer at tracerIndex has put its blame into the transaction structure; the tracer
		/// whose start opened the transaction gets status 2 (it also ends it), the others 1.
		/// </summary>
		public virtual void setStartedBlame(int tracerIndex)
		{
			fTransactionStatus[tracerIndex] = fTransactionStartPending ? 2 : 1;
			fTransactionStartPending = false;
		}

		/// <summary>0: no blame started for the tracer; 1: started; 2: started and opened the transaction.</summary>
		public virtual int getTransactionStatus(int tracerIndex)
		{
			return fTransactionStatus[tracerIndex];
		}

		public virtual ITransactionElement getLastFrontendCursor()
		{
			return fLastFrontendCursor;
		}

		public virtual void setLastFrontendCursor(ITransactionElement frontendCursor)
		{
			fLastFrontendCursor = frontendCursor;
		}

		public virtual ITransactionElement getStartTransactionElement()
		{
			return fStartTransactionElement;
		}

		public virtual void setStartTransactionElement(ITransactionElement element)
		{
			fStartTransactionElement = element;
			getTransactionCache().setStartTransactionElement(element);
		}

		public virtual void addAppMapSocketCursor(ITransactionElement cursorElement)
		{
			if (fAppMapSocketCursors == null)
			{
				fAppMapSocketCursors = new ArrayListGlue(2);
			}
			fAppMapSocketCursors.add(cursorElement);
		}

		public virtual IteratorGlue getAppMapSocketCursors()
		{
			if (fAppMapSocketCursors == null)
			{
				return new ArrayListGlue(0).iterator();
			}
			return fAppMapSocketCursors.iterator();
		}

		/// <summary>The transaction structure reached an element whose app map data must be sent (again) for this call.</summary>
		public virtual void setHasNewCursor()
		{
			fHasNewCursor = true;
		}

		/// <summary>True when this call opened an app map cursor, or reached one that must be sent again.</summary>
		public virtual bool hasNewAppMapCursor()
		{
			return fHasNewCursor || (fAppMapSocketCursors != null && fAppMapSocketCursors.size() > 0);
		}

		public virtual ListGlue getTransactionInstanceList()
		{
			return getTransactionCache().getTransactionInstanceList();
		}

		public virtual bool isTransactionAborted()
		{
			return getTransactionCache().isTransactionAborted();
		}

		public virtual TransactionCollectStatus getTransactionCollectionStatus()
		{
			return getTransactionCache().getTransactionCollectionStatus();
		}

		public virtual void setTransactionCollectStatus(TransactionCollectStatus tcs)
		{
			getTransactionCache().setTransactionCollectStatus(tcs);
		}

		public virtual IStallPoint getStallPoint()
		{
			return getTransactionCache().getStallPoint();
		}

		public virtual void incrementErrorMetric()
		{
			getTransactionCache().incrementErrorMetric();
		}

		public virtual object putInTransactionCache(object key, object value_Renamed)
		{
			return getTransactionCache().putInCache(key, value_Renamed);
		}

		public virtual object getFromTransactionCache(object key)
		{
			return getTransactionCache().getFromCache(key);
		}

		public virtual void notifyStackElementOfNewCrossCorrelation(object key)
		{
			getTransactionCache().notifyStackElementOfNewCrossCorrelation(key);
		}

		/// <summary>This call is told when a correlation id is seen later in its transaction.</summary>
		public virtual void submitForLateCrossCorrelationNotification()
		{
			getTransactionCache().addStackElementForNotificationOnCrossCorrelation(this);
		}

		/// <summary>
		/// The traced call that is current on a thread: one per transaction cache, and the
		/// thread stack of InvocationData.
		/// </summary>
		public class InvocationDataThreadLocal : ThreadLocalGlue
		{
		}

		/// <summary>The thread's virtual stack seen as a transaction cache provider.</summary>
		private sealed class VirtualStackCursor : ITransactionCacheProvider
		{
			public ITransactionCache getCurrentCache()
			{
				return VirtualStack.getTransactionCache();
			}

			public IStackElement getTopOfStack()
			{
				return VirtualStack.peek();
			}
		}
	}
}

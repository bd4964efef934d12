/*
 * Reports one traced method call to the ARF client as a pair of line messages: a call message
 * built at entry and a return message built at exit. The constructor builds the common tracers
 * from the probe's factories, enters any reentrancy guards they ask for, and takes a per-thread
 * sequence number only when the probe has at least one factory slot. The agent then passes in the
 * called method, invocation object, object parameters, return value and thrown exception through
 * the setters. Each common tracer reads these back through the ICallData members while filling in
 * the messages. startTrace comes before finishTrace, which releases the guards and links its
 * message to the call by the same sequence number.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.introscope.agent.trace.utils;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.tracer.arf
{
    /// <summary>
    /// Each instance holds the data of a single call in its fields, and nothing resets them between
    /// calls.
    /// </summary>
    public class ArfMethodTracer :
            IParameterizedMethodTracer, IMethodTracer, ICallData
    {
        private IModuleFeedbackChannel fFeedback;
        private FeedbackDebugFlag fDebug;
        private ArfClient fArfClient;

        private MethodBase fCalledMethod;
        private Object fInvocationObject;
        /// <summary>
        /// Fixed room for 16 object parameters: setParameter drops any parameter with index 16 or
        /// above, and GetParam then returns null for it.
        /// </summary>
        private Object[] fParams = new Object[16];
        /// <summary>
        /// One past the highest stored index, so GetParam treats every lower index as present, and
        /// slots that were never set read as null.
        /// </summary>
        private int fParamCount = 0;
        private Object fResult;
        private Exception fException;
        private ByInstanceMethodEntryGuard fInstanceEntryGuard = null;
        private ByMethodNameMethodEntryGuard fMethodNameEntryGuard = null;
        /// <summary>
        /// Stays -1 when the probe has no tracer factories, and then startTrace and finishTrace
        /// send nothing.
        /// </summary>
        private long fSequenceNumber = -1;
        private String fThreadId;
        /// <summary>
        /// Each thread has its own copy, starting at 0, which CurrentThreadId reads as not yet
        /// assigned.
        /// </summary>
        [ThreadStatic]
        private static long sThreadLocalId;
        /// <summary>
        /// Per-thread counter behind NextArfSeq; 0 means this thread has not drawn a number yet.
        /// </summary>
        [ThreadStatic]
        private static long sThreadLocalSeq;
        /// <summary>
        /// Shared by all threads and advanced only with Interlocked.Add, so each thread gets a
        /// distinct id starting at 1.
        /// </summary>
        private static long sNextThreadId = 0;

        /// <summary>
        /// One slot per configured factory, in factory order; a slot is null when its reentrancy
        /// guard refused the call.
        /// </summary>
        private ICommonTracer[] fTracers = null;
        private ProbeInformation fProbeInfo;
        private int fProbeHash;
        private String fProbeClassName;
        private String fProbeMethodName;
        private String fProbeMethodDescriptor;
        private String fTracerEncoding;
        
        public ArfMethodTracer(ProbeInformation probeInfo, int probeHashCode, String probeClassName,
            String probeMethodName, String probeMethodDescriptor,
            Object tracedObject, String tracerEncoding, IModuleFeedbackChannel feedback) {
            fFeedback = feedback;
            fDebug = new FeedbackDebugFlag(feedback);
            fArfClient = ArfClient.Instance;
            fProbeInfo = probeInfo;
            fProbeHash = probeHashCode;
            fInvocationObject = tracedObject;
            fProbeClassName = probeClassName;
            fProbeMethodName = probeMethodName;
            fProbeMethodDescriptor = probeMethodDescriptor;
            fTracerEncoding = tracerEncoding;
            if (fDebug.Enabled()) {
                feedback.debug("ARF Method Tracer: load trace " + (tracerEncoding==null ? "" : tracerEncoding));
            }
            // Tracers are loaded before the sequence number is taken because the slot count
            // decides whether this call is reported. The count includes slots nulled by a guard,
            // so a call whose tracers are all refused still sends both messages, only without
            // tracer data.
            loadTracers();
            if (fTracers.Length > 0) {
                fSequenceNumber = NextArfSeq;
            }
            // Read on the constructing thread, and both messages reuse this value, so they carry
            // the entry thread's id.
            fThreadId = CurrentThreadId.ToString();
        }

        public Object InvocationObject {
            get { return fInvocationObject; }
        }

        /// <summary>
        /// Returns null for any index that setParameter never reached, and for primitive
        /// parameters, which are never stored.
        /// </summary>
        public Object GetParam(int index) {
            if (index < fParamCount) {
                return fParams[index];
            }
            return null;
        }

        public Object Result {
            get { return fResult; }
        }

        public Exception Thrown {
            get { return fException; }
        }

        /**
         * Creates the common tracer instances from the factories configured for this probe.
         */
        private void loadTracers() {
            ICommonTracerFactory[] factories = fProbeInfo.getCommonTracerFactories();
            fTracers = new ICommonTracer[factories.Length];
            int trx = 0;
            // Each reentrancy kind gets one guard, created and entered for the first factory that
            // asks for it; later factories of the same kind reuse its Allow answer, so the guard
            // is entered once per call and exited once in finishTrace.
            foreach (ICommonTracerFactory tf in factories) {
                fTracers[trx] = tf.ICommonTracerFactory_allocateTracer(trx, null);
                bool allowTracer = true;
                ReentrancyLevel rLevel = calculateReentrancyLevel(tf, ReentrancyLevel.kNone);
                if (rLevel == ReentrancyLevel.kInstance) {
                    if (fInstanceEntryGuard == null) {
                        // A static call has no invocation object, so the class name becomes the
                        // key and all static calls of that class share one guard.
                        Object instanceGuardKey = (fInvocationObject == null ? (Object)fProbeClassName : fInvocationObject);
                        fInstanceEntryGuard = new ByInstanceMethodEntryGuard(instanceGuardKey);
                        fInstanceEntryGuard.EnterMethod();
                    }
                    allowTracer = fInstanceEntryGuard.Allow;
                } else if (rLevel == ReentrancyLevel.kMethodName) {
                    if (fMethodNameEntryGuard == null) {
                        // Name plus descriptor form the key, so overloads with different
                        // descriptors are guarded separately.
                        String methodGuardKey = fProbeMethodName + fProbeMethodDescriptor;
                        fMethodNameEntryGuard = new ByMethodNameMethodEntryGuard(methodGuardKey);
                        fMethodNameEntryGuard.EnterMethod();
                    }
                    allowTracer = fMethodNameEntryGuard.Allow;
                }
                if (!allowTracer) {
                    // The tracer was already allocated; clearing its slot keeps positions aligned
                    // with factory indexes and makes startTrace and finishTrace skip it.
                    fTracers[trx] = null;
                } else {
                    if (fDebug.Enabled()) {
                        fFeedback.debug("Added ARF tracer " + fTracers[trx].GetType().Name);
                    }
                }
                trx++;
            }
            // Only an empty factory list logs this; slots nulled by a guard do not.
            if (fTracers.Length == 0 && fDebug.Enabled()) {
                fFeedback.debug("No compatible tracers found for "
                    + fProbeInfo.getProbeIdentification().getRuntimePackageAndClassName());
            }
        }

        public void IMethodTracer_startTrace() {
            if (fSequenceNumber < 0) {
                return;
            }
            // The call message carries a timestamp, this call's sequence number, the thread id and
            // a function text of the form "Class Method Descriptor".
            ArfMessage message = new ArfMessage("fnC");
            message.Ts = SystemGlue.currentTimeMillis();
            message.Seq = fSequenceNumber;
            message.Tid = fThreadId;
            message.Fn = StripAssembly(fProbeClassName) + " " + fProbeMethodName;
            if (!StringUtils.isEmpty(fProbeMethodDescriptor)) {
                String sig = fProbeMethodDescriptor;
                // apologies for making a mess of C# type names in profiling frameworks.
                int idx = sig.IndexOf("[");
                while (idx >= 0) {
                    int end = sig.IndexOf("]");
                    if (idx > 0) {
                        sig = sig.Substring(0, idx) + sig.Substring(end + 1);
                    } else {
                        sig = sig.Substring(end + 1);
                    }
                    idx = sig.IndexOf("[");
                }
                message.Fn += " " + sig;
            }
            // The client maps the full function text to an id, and a positive id means the text
            // itself does not need to go with the message.
            message.FnId = fArfClient.GetFunctionId(message.Fn);
            if (message.FnId > 0) {
                // no need to transmitt
                message.Fn = null;
            }
            // Tracers add their own fields in factory order before the message is serialised and
            // sent.
            for (int ix = 0; ix < fTracers.Length; ix++) {
                if (fTracers[ix] != null) {
                    fTracers[ix].ICommonTracer_startTrace(this, message);
                }
            }
            String resultMessage = message.WriteMessage();
            fArfClient.SendDataMessage(resultMessage);
        }

        /// <summary>
        /// Drops one leading bracketed prefix only: "[lib]Ns.T" gives "Ns.T", and a name with no
        /// leading '[' comes back unchanged.
        /// </summary>
        private static String StripAssembly(String typeName) {
            string name = typeName;
            if (typeName.StartsWith("[")) {
                name = typeName.Substring(typeName.IndexOf("]") + 1);
            }
            return name;
        }

        /// <summary>
        /// The instance value gives kInstance and the method-name value gives kMethodName; a
        /// missing parameter list, a missing parameter or any other value keeps the given default.
        /// </summary>
        private ReentrancyLevel calculateReentrancyLevel(ICommonTracerFactory factory,
                ReentrancyLevel defaultReentrancyLevel) {
            ReentrancyLevel reentrancyLevel = defaultReentrancyLevel;
            AttributeListing tracerParameters = factory.ICommonTracerFactory_Parameters;
            String rLevelParameter = (tracerParameters == null ? null
                : tracerParameters.get_Renamed(ITracerFactory_Fields.kReentrancyKey));
            if (rLevelParameter != null) {
                if (rLevelParameter.Equals(ITracerFactory_Fields.kReentrancyInstanceValue)) {
                    reentrancyLevel = ReentrancyLevel.kInstance;
                } else {
                    if (rLevelParameter.Equals(ITracerFactory_Fields.kReentrancyMethodNameValue)) {
                        reentrancyLevel = ReentrancyLevel.kMethodName;
                    }
                }
            }
            return reentrancyLevel;
        }

        public void IMethodTracer_setCalledMethod(MethodBase m) {
            fCalledMethod = m;
        }

        public void IMethodTracer_setInvocationObject(Object o) {
            fInvocationObject = o;
        }

        public void IMethodTracer_setReturnValue(Object o) {
            fResult = o;
        }

        /// <summary>
        /// A value that is not an Exception is stored as null, so Thrown and the exception part of
        /// the return message stay empty.
        /// </summary>
        public void IMethodTracer_setThrownException(Object o) {
            fException = o as Exception;
        }

        public void IMethodTracer_finishTrace() {
            // Guards are exited before the sequence check so they are released even for calls that
            // send no messages; each was entered once in loadTracers.
            if (fMethodNameEntryGuard != null) {
                fMethodNameEntryGuard.ExitMethod();
            }
            if (fInstanceEntryGuard != null) {
                fInstanceEntryGuard.ExitMethod();
            }
            if (fSequenceNumber < 0) {
                return;
            }
            ArfMessage rmessage = new ArfMessage("fnR");
            // Cseq carries the call message's Seq, which is how the receiver pairs this return
            // with its call.
            rmessage.Cseq = fSequenceNumber;
            rmessage.Ts = SystemGlue.currentTimeMillis();
            rmessage.Tid = fThreadId;
            if (fException != null && fException is Exception) {
                Exception throwable = fException;
                rmessage.Exc = new Dictionary<String,Object>();
                Type exceptionType = throwable.GetType();
                // The class name is the namespace plus the type name, such as
                // "System.IO.IOException"; the message text is added only when it is not empty.
                rmessage.Exc["class"] = exceptionType.Namespace + "." + exceptionType.Name;
                if (!StringUtils.isEmpty(throwable.Message)) {
                    rmessage.Exc["msg"] = throwable.Message;
                }
            }
            for (int ix = 0; ix < fTracers.Length; ix++) {
                if (fTracers[ix] != null) {
                    fTracers[ix].ICommonTracer_finishTrace(this, rmessage);
                }
            }
            String resultMessage = rmessage.WriteMessage();
            fArfClient.SendDataMessage(resultMessage);
            if (fDebug.Enabled()) {
                fFeedback.debug("ARF Method Tracer: finish trace ");
            }
        }

        /// <summary>
        /// Primitive parameters are ignored; only the Object overload stores values for GetParam.
        /// </summary>
        public void IParameterizedMethodTracer_setParameter(int index, byte value) {}

        public void IParameterizedMethodTracer_setParameter(int index, sbyte value) {}

        public void IParameterizedMethodTracer_setParameter(int index, char value) {}

        public void IParameterizedMethodTracer_setParameter(int index, double value) {}

        public void IParameterizedMethodTracer_setParameter(int index, float value) {}

        public void IParameterizedMethodTracer_setParameter(int index, int value) {}

        public void IParameterizedMethodTracer_setParameter(int index, uint value) {}

        public void IParameterizedMethodTracer_setParameter(int index, long value) {}

        public void IParameterizedMethodTracer_setParameter(int index, ulong value) {}

        public void IParameterizedMethodTracer_setParameter(int index, short value) {}

        public void IParameterizedMethodTracer_setParameter(int index, ushort value) {}

        public void IParameterizedMethodTracer_setParameter(int index, bool value) {}

        public void IParameterizedMethodTracer_setParameter(int index, Object value) {
            if (index < fParams.Length) {
                fParams[index] = value;
                // This takes the highest index stored, so primitive parameters before an object
                // parameter, which are not stored, still leave it reachable through GetParam.
                fParamCount = Math.Max(fParamCount, index + 1);
            }
            if (fDebug.Enabled()) {
                fFeedback.debug("Remote Method Tracer: set param " + index + " " + value);
            }
        }

        /// <summary>
        /// Primitive return values are ignored, so Result holds only object return values.
        /// </summary>
        public void IParameterizedMethodTracer_setReturnValue(byte value) {}

        public void IParameterizedMethodTracer_setReturnValue(sbyte value) {}

        public void IParameterizedMethodTracer_setReturnValue(char value) {}

        public void IParameterizedMethodTracer_setReturnValue(double value) {}

        public void IParameterizedMethodTracer_setReturnValue(float value) {}

        public void IParameterizedMethodTracer_setReturnValue(int value) {}

        public void IParameterizedMethodTracer_setReturnValue(uint value) {}

        public void IParameterizedMethodTracer_setReturnValue(long value) {}

        public void IParameterizedMethodTracer_setReturnValue(ulong value) {}

        public void IParameterizedMethodTracer_setReturnValue(short value) {}

        public void IParameterizedMethodTracer_setReturnValue(ushort value) {}

        public void IParameterizedMethodTracer_setReturnValue(bool value) {}

        public void IParameterizedMethodTracer_setReturnValue(Object value) {
            fResult = value;
        }

        public void IParameterizedMethodTracer_setThrownException(Object exception) {
            fException = exception as Exception;
        }

        /// <summary>
        /// Returns false in every case, and the two setters below ignore their flags.
        /// </summary>
        public bool IMethodTracer_shouldStub() {
            return false;
        }

        public void IMethodTracer_setShouldStub(bool flag) {}

        public void IMethodTracer_setReentrancyOverwrite(bool flag) {}

        /// <summary>
        /// The first call on a thread returns 1, then 2, 3 and so on, so numbers are unique within
        /// a thread only.
        /// </summary>
        public static long NextArfSeq {
            get {
                if (sThreadLocalSeq == 0) {
                    sThreadLocalSeq = 1;
                }
                return sThreadLocalSeq++;
            }
        }

        /// <summary>
        /// Gives the current thread a process-wide id on first use (the first thread to ask gets 1,
        /// the next 2), and later calls on that thread return the cached value.
        /// </summary>
        public static long CurrentThreadId {
            get {
                long id = sThreadLocalId;
                if (id == 0) {
                    id = Interlocked.Add(ref sNextThreadId, 1);
                    sThreadLocalId = id;
                }
                return id;
            }
        }
    }
}

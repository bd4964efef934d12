/*
 * Wraps each dynamic instrumentation request in an ExecuteWithCallback subclass, which stores the
 * request arguments and the bean when constructed and does the work only when execute(listener) is
 * called later. Most subclasses call one bean query or change method and pass the return value to
 * listener.deliverResult, usually cast to DynamicInstrumentationResult. Group directive changes
 * work differently: the work goes into a nested ExecuteInstrumentation that also implements
 * CommonExecute, is run by checkAndExecute, and its outcome goes through
 * getGroupInstrumentationInfoResult and then synchronizePermanentResult. Requests over a map of
 * groups or a list of labels deliver one result per item and set the lastResult flag themselves.
 * The label export closes its notification callback when its loop ends.
 */
using System.IO;
using com.melsabex.introscope.spec.server.beans;
using com.melsabex.introscope.agent.beans;
using com.melsabex.util.task;
using com.melsabex.introscope.agent;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.dotnetglue.java.io;
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.util;

/// <summary>
/// Introscope Agent Instrumentation Bean.
/// </summary>
namespace com.melsabex.introscope.autoprobe.dynamic {
	using Callback = com.melsabex.isengard.messageprimitives.callback.Callback;
	using AAgentRemoteBean = com.melsabex.introscope.agent.beans.AAgentRemoteBean;

	using IAgentDynamicInstrumentationServiceWithCallbacks = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IAgentDynamicInstrumentationServiceWithCallbacks;
	using IDynamicInstrumentationListener = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationListener;
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;
	using InstrumentationInfo = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.InstrumentationInfo;
	using GroupInstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.GroupInstrumentationInfoResult;
	using IAgentDynamicInstrumentationService = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IAgentDynamicInstrumentationService;
	using IDynamicInstrumentationImplementationConstants = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationImplementationConstants;

	using DynamicDirectivesNotification = com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace.DynamicDirectivesNotification;
	using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
	using String = System.String;
	using StackTraceElementGlue = System.Diagnostics.StackFrame;
	using StringBufferGlue = System.Text.StringBuilder;
	using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
	using ExceptionGlue = System.Exception;
	using DataInput = com.melsabex.dotnetglue.java.io.DataInputGlue;
	using DataInputStream = com.melsabex.dotnetglue.java.io.DataInputStreamGlue;
	using DataOutput = com.melsabex.dotnetglue.java.io.DataOutputGlue;
	using DataOutputStream = com.melsabex.dotnetglue.java.io.DataOutputStreamGlue;
	using FileGlue = com.melsabex.dotnetglue.java.io.FileGlue;
	using InputStream = System.IO.Stream;
	using IOExceptionGlue = System.IO.IOException;
	using OutputStream = System.IO.Stream;
	using StringReader = System.IO.StringReader;
	using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
	using MapEntryGlue = com.melsabex.dotnetglue.java.util.MapEntryGlue;
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	using TimeSpan = System.TimeSpan;

public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService {

    private partial class AnonymousClassExecuteWithCallback15 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private partial class AnonymousClassIExecutableItem : IExecutableItem {
            /// <summary>
            /// Queued work keeps running only while the notification callback is still open. Once
            /// it is closed, pending items report that they should no longer execute.
            /// </summary>
            public virtual bool IExecutableItem_shouldStillExecute() {
                // The cast to Callback is what gives access to isClosed. If the object is not a
                // Callback at run time, the cast throws InvalidCastException instead of returning
                // a value. Negating isClosed gives true while the callback is open and false after
                // close.
                return !((Callback) callback).isClosed();
            }
        }
    }

    /// <summary>
    /// Each AnonymousClassExecuteWithCallback class captures its request arguments and the bean at
    /// construction. The base class is given Param1 and Param2, and execute() later runs the
    /// matching bean method and delivers exactly one result to the listener.
    /// </summary>
    private class AnonymousClassExecuteWithCallback16 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        /// <summary>
        /// This is the bean that execute() calls. InitBlock sets it once, it is never reassigned
        /// afterwards, and it is read only through Enclosing_Instance.
        /// </summary>
        private AgentDynamicInstrumentationBean enclosingInstance;
        /// <summary>
        /// The constructor body calls this only after base(Param1, Param2) has returned, because C#
        /// runs the base constructor first. So enclosingInstance is still null while the base
        /// constructor runs, and nothing reached from there can use it.
        /// </summary>
        private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance) {
            this.enclosingInstance = enclosingInstance;
        }
        /// <summary>
        /// This is a read-only accessor. Every execute() in these classes reaches the bean through
        /// it. In the classes with a nested work item, that item follows the accessor twice to get
        /// from the callback object to the bean.
        /// </summary>
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        /// <summary>
        /// The two bean arguments are stored separately. enclosingInstance is the bean the query
        /// runs on. Param1 goes, with Param2, only to the base constructor. Nothing here checks
        /// that the two are the same object.
        /// </summary>
        internal AnonymousClassExecuteWithCallback16(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(enclosingInstance);
        }
        /// <summary>
        /// The status is read when execute() runs, not when the request object is built. Any change
        /// between queueing and execution is therefore reflected in what the listener receives.
        /// </summary>
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // The status is delivered without a cast, unlike most siblings, which cast their
            // result to DynamicInstrumentationResult.
            listener.deliverResult(Enclosing_Instance.getDynamicInstrumentationStatus());
        }
    }

    /// <summary>
    /// Reports the bean's groups. Like its siblings, this class holds only the bean until execute()
    /// runs, so building it does not query anything.
    /// </summary>
    private class AnonymousClassExecuteWithCallback17 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance) {
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback17(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // The explicit cast converts the return value of getGroups to the listener's parameter
            // type. If the object at run time is not a DynamicInstrumentationResult, the cast
            // throws InvalidCastException and the listener gets nothing.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getGroups());
        }
    }

    /// <summary>
    /// Queries instrumentation info filtered by a method pattern and a class pattern. Both strings
    /// are stored unchanged; any matching or validation is left to getInstrumentationInfo.
    /// </summary>
    private class AnonymousClassExecuteWithCallback18 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String methodPattern;
        private String classPattern;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String methodPattern, String classPattern, AgentDynamicInstrumentationBean enclosingInstance) {
            this.methodPattern = methodPattern;
            this.classPattern = classPattern;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        /// <summary>
        /// The constructor takes its arguments in the order methodPattern, classPattern, bean,
        /// Param1, Param2. Both patterns are plain strings, so a caller that swaps them gets no
        /// error, only a different query.
        /// </summary>
        internal AnonymousClassExecuteWithCallback18(String methodPattern, String classPattern, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(methodPattern, classPattern, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // The method pattern is passed before the class pattern, matching the order of the
            // constructor arguments.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getInstrumentationInfo(methodPattern, classPattern));
        }
    }

    /// <summary>
    /// Queries instrumentation info for one group, using the overload of getInstrumentationInfo
    /// that takes a single string.
    /// </summary>
    private class AnonymousClassExecuteWithCallback19 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String groupName;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String groupName, AgentDynamicInstrumentationBean enclosingInstance) {
            this.groupName = groupName;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback19(String groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(groupName, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // groupName was captured when the object was constructed and is passed as is, null
            // included. Whatever getInstrumentationInfo does with it decides the result.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getInstrumentationInfo(groupName));
        }
    }

    /// <summary>
    /// Asks for instrumentation info with no filter, through the parameterless
    /// getInstrumentationInfo. The three classes that call getInstrumentationInfo differ only in
    /// how many strings they pass, which selects the overload.
    /// </summary>
    private class AnonymousClassExecuteWithCallback20 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance) {
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback20(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getInstrumentationInfo());
        }
    }

    /// <summary>
    /// Lists label instrumentation info for all labels, through the parameterless
    /// getLabelInstrumentationInfo. AnonymousClassExecuteWithCallback22 is the variant that names a
    /// single label.
    /// </summary>
    private class AnonymousClassExecuteWithCallback21 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance) {
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback21(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getLabelInstrumentationInfo());
        }
    }

    /// <summary>
    /// Fetches label instrumentation info for the one label name captured at construction.
    /// </summary>
    private class AnonymousClassExecuteWithCallback22 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String labelName;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String labelName, AgentDynamicInstrumentationBean enclosingInstance) {
            this.labelName = labelName;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback22(String labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(labelName, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getLabelInstrumentationInfo(labelName));
        }
    }

    /// <summary>
    /// Looks up method calls matching a method pattern and a class pattern, through the two-string
    /// overload of getMethodCalls.
    /// </summary>
    private class AnonymousClassExecuteWithCallback23 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String methodPattern;
        private String classPattern;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String methodPattern, String classPattern, AgentDynamicInstrumentationBean enclosingInstance) {
            this.methodPattern = methodPattern;
            this.classPattern = classPattern;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback23(String methodPattern, String classPattern, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(methodPattern, classPattern, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // Same argument order as AnonymousClassExecuteWithCallback18: the method pattern comes
            // first, then the class pattern.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getMethodCalls(methodPattern, classPattern));
        }
    }

    /// <summary>
    /// Looks up method calls by resource name. It uses the one-string overload of getMethodCalls,
    /// so it shares the method name with AnonymousClassExecuteWithCallback23 but selects by a
    /// different key.
    /// </summary>
    private class AnonymousClassExecuteWithCallback24 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String resourceName;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String resourceName, AgentDynamicInstrumentationBean enclosingInstance) {
            this.resourceName = resourceName;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback24(String resourceName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(resourceName, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.getMethodCalls(resourceName));
        }
    }

    /// <summary>
    /// Lists the methods that match a class pattern, through getMethods.
    /// </summary>
    private class AnonymousClassExecuteWithCallback25 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String classPattern;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String classPattern, AgentDynamicInstrumentationBean enclosingInstance) {
            this.classPattern = classPattern;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback25(String classPattern, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(classPattern, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // No cast is applied here either; getMethods returns a value the listener accepts
            // directly.
            listener.deliverResult(Enclosing_Instance.getMethods(classPattern));
        }
    }

    /// <summary>
    /// Lists the packages or assemblies reported by the bean. The bean is the only state it needs
    /// beyond what the base class holds.
    /// </summary>
    private class AnonymousClassExecuteWithCallback26 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance) {
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback26(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // Delivered directly, with no cast, like getMethods above.
            listener.deliverResult(Enclosing_Instance.getPackagesOrAssemblies());
        }
    }

    /// <summary>
    /// Makes the instrumentation recorded under one label permanent.
    /// </summary>
    private class AnonymousClassExecuteWithCallback27 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String labelName;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String labelName, AgentDynamicInstrumentationBean enclosingInstance) {
            this.labelName = labelName;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback27(String labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(labelName, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // Making a label permanent returns a single result to the listener.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.makePermanent(labelName));
        }
    }

    /// <summary>
    /// Removes instrumentation selected by five strings: method pattern, class pattern, resource
    /// name, tracer type and group name.
    /// </summary>
    private class AnonymousClassExecuteWithCallback28 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String methodPattern;
        private String classPattern;
        private String resourceName;
        private String tracerType;
        private String groupName;
        private AgentDynamicInstrumentationBean enclosingInstance;
        /// <summary>
        /// Each selector is stored in the field with the same name. The parameter order here has to
        /// match both the constructor call and the removeInstrumentation call in execute().
        /// </summary>
        private void InitBlock(String methodPattern, String classPattern, String resourceName, String tracerType, String groupName, AgentDynamicInstrumentationBean enclosingInstance) {
            this.methodPattern = methodPattern;
            this.classPattern = classPattern;
            this.resourceName = resourceName;
            this.tracerType = tracerType;
            this.groupName = groupName;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback28(String methodPattern, String classPattern, String resourceName, String tracerType, String groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // All five selectors are passed in the order captured by the constructor. Reordering
            // the fields or arguments would silently swap patterns.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.removeInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName));
        }
    }

    /// <summary>
    /// Removes the instrumentation recorded under one label.
    /// </summary>
    private class AnonymousClassExecuteWithCallback29 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String labelName;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String labelName, AgentDynamicInstrumentationBean enclosingInstance) {
            this.labelName = labelName;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback29(String labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(labelName, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // This is the label-based overload of removeInstrumentation, distinct from the
            // five-argument pattern-based one above.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.removeInstrumentation(labelName));
        }
    }

    /// <summary>
    /// Makes the current group directives permanent. Unlike the query classes, it does not call the
    /// bean directly: it builds a work item and runs it through checkAndExecute.
    /// </summary>
    private class AnonymousClassExecuteWithCallback30 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance) {
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback30(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // Making the group directives permanent goes through the same checkAndExecute, group
            // result and synchronize chain as the enable/disable requests, so the listener
            // receives a GroupInstrumentationInfoResult.
            listener.deliverResult((DynamicInstrumentationResult) Enclosing_Instance.synchronizePermanentResult(Enclosing_Instance.getGroupInstrumentationInfoResult(Enclosing_Instance.checkAndExecute(new AnonymousClassExecuteInstrumentation12(this)))));
        }
        /// <summary>
        /// The work item that checkAndExecute runs for this request. It holds only the callback
        /// object, and reaches the service through the bean when execute() runs.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation12 : ExecuteInstrumentation, CommonExecute {
            private AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback30 enclosingInstance;

            public AnonymousClassExecuteInstrumentation12(AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback30 enclosingInstance) {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback30 enclosingInstance) {
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback30 Enclosing_Instance {
                get {
                    return enclosingInstance;
                }
            }
            /// <summary>
            /// The value returned here goes back to checkAndExecute. The outer execute() passes
            /// whatever checkAndExecute returns on to getGroupInstrumentationInfoResult.
            /// </summary>
            public virtual DynamicInstrumentationResult execute() {
                // This reaches the outer bean through two enclosing levels: first the callback
                // class, then the bean.
                return Enclosing_Instance.Enclosing_Instance.getDynamicInstrumentationService().makePermanentGroupDirectives();
            }
        }
    }

    /// <summary>
    /// Enables or disables the directive of one group. The flag is kept boxed until the nested work
    /// item runs.
    /// </summary>
    private class AnonymousClassExecuteWithCallback31 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private String groupName;
        /// <summary>
        /// The enabled state is held as a boxed BooleanGlue until execution, where it is unboxed.
        /// </summary>
        private BooleanGlue isEnabled;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(String groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean enclosingInstance) {
            this.groupName = groupName;
            this.isEnabled = isEnabled;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback31(String groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(groupName, isEnabled, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // The raw result of the directive change is converted to a group result and then
            // synchronized with the permanent state before delivery. The same chain is used in
            // AnonymousClassExecuteWithCallback30 and AnonymousClassExecuteWithCallback32.
            GroupInstrumentationInfoResult result = Enclosing_Instance.synchronizePermanentResult(Enclosing_Instance.getGroupInstrumentationInfoResult(Enclosing_Instance.checkAndExecute(new AnonymousClassExecuteInstrumentation12(groupName, isEnabled, this))));
            // Exactly one result is delivered for the single group, and its lastResult flag is
            // left as the conversion chain set it. AnonymousClassExecuteWithCallback32 is
            // different: it sets that flag itself.
            listener.deliverResult((DynamicInstrumentationResult) result);
        }
        /// <summary>
        /// Each callback class declares its own private AnonymousClassExecuteInstrumentation12. The
        /// name is shared by three separate types, each bound to its own enclosing class and
        /// fields.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation12 : ExecuteInstrumentation, CommonExecute {
            private String groupName;
            private BooleanGlue isEnabled;
            private AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback31 enclosingInstance;

            /// <summary>
            /// Copies the group name and the boxed flag, so the work item does not depend on the
            /// callback object's fields once it exists.
            /// </summary>
            public AnonymousClassExecuteInstrumentation12(String groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback31 enclosingInstance) {
                InitBlock(groupName, isEnabled, enclosingInstance);
            }
            private void InitBlock(String groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback31 enclosingInstance) {
                this.groupName = groupName;
                this.isEnabled = isEnabled;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback31 Enclosing_Instance {
                get {
                    return enclosingInstance;
                }
            }
            public virtual DynamicInstrumentationResult execute() {
                // The enabled flag is unboxed here, so a null isEnabled fails at this point rather
                // than when the request is queued.
                return Enclosing_Instance.Enclosing_Instance.executeSetGroupDirective(groupName, isEnabled.booleanValue(), IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
            }
        }
    }

    /// <summary>
    /// Applies several group directives in one request, taken from a map of group name to
    /// BooleanGlue enabled flag.
    /// </summary>
    private class AnonymousClassExecuteWithCallback32 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        /// <summary>
        /// Each key must be a String and each value a BooleanGlue. execute() casts every entry, and
        /// an entry of another type throws InvalidCastException partway through the loop. By then
        /// the earlier entries have already been applied and their results delivered.
        /// </summary>
        private MapGlue groupNamesWithStatus;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(MapGlue groupNamesWithStatus, AgentDynamicInstrumentationBean enclosingInstance) {
            this.groupNamesWithStatus = groupNamesWithStatus;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback32(MapGlue groupNamesWithStatus, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(groupNamesWithStatus, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
             // Each map entry (group name to enabled flag) is applied on its own and produces its
             // own result. The order of results follows the map's entry iteration order.
             IteratorGlue i = ((CollectionGlue) groupNamesWithStatus.entrySet()).iterator();
             // The iterator decides two things: whether the loop goes on, and, after the directive
             // is applied, whether this entry's result is marked as last.
             while (i.hasNext()) {
                // The entry is read through MapEntryGlue, and its key and value are cast
                // separately. A null value reaches the work item as is, and unboxing it there is
                // what fails.
                MapEntryGlue entry = (MapEntryGlue)i.next();
                String groupName = (String)entry.getKey();
                BooleanGlue isEnabled = (BooleanGlue)entry.getValue();
                // The two extra arguments to checkAndExecute select a different mode from the
                // single-group path in AnonymousClassExecuteWithCallback31, which uses the
                // one-argument overload. Their meaning is defined by checkAndExecute.
                GroupInstrumentationInfoResult result = Enclosing_Instance.synchronizePermanentResult(Enclosing_Instance.getGroupInstrumentationInfoResult(Enclosing_Instance.checkAndExecute(new AnonymousClassExecuteInstrumentation12(groupName, isEnabled, this), true, false)));
                // Only the result for the final entry is flagged as last. If the map is empty,
                // nothing is delivered, so no last result is ever sent.
                if (i.hasNext()) {
                 // With entries g1 then g2, g1 is applied and hasNext() is still true, so its
                 // result is sent with lastResult false. g2 is applied next, hasNext() is false,
                 // and its result is sent with lastResult true.
                 result.setLastResult(BooleanGlue.kFalse);
                } else {
                 result.setLastResult(BooleanGlue.kTrue);
                }
                // setLastResult has already been called on result. So a null result from
                // synchronizePermanentResult would throw NullReferenceException before this
                // delivery, and execute() would stop there.
                listener.deliverResult((DynamicInstrumentationResult) result);
             }
        }
        /// <summary>
        /// The work item for one map entry. It carries its own copy of the name and the flag, so
        /// each checkAndExecute call sees the entry it was created for.
        /// </summary>
        private class AnonymousClassExecuteInstrumentation12 : ExecuteInstrumentation, CommonExecute {
            private String groupName;
            private BooleanGlue isEnabled;
            private AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback32 enclosingInstance;

            /// <summary>
            /// Creates a fresh item on each loop pass. Items are never reused between entries.
            /// </summary>
            public AnonymousClassExecuteInstrumentation12(String groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback32 enclosingInstance) {
                InitBlock(groupName, isEnabled, enclosingInstance);
            }
            private void InitBlock(String groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback32 enclosingInstance) {
                this.groupName = groupName;
                this.isEnabled = isEnabled;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback32 Enclosing_Instance {
                get {
                    return enclosingInstance;
                }
            }
            public virtual  DynamicInstrumentationResult execute() {
                // The without-busy variant is used inside the loop over several groups. This
                // differs from the single-group path, which goes through executeSetGroupDirective.
                GroupInstrumentationInfoResult result = Enclosing_Instance.Enclosing_Instance.getDynamicInstrumentationService().setGroupDirectiveWithoutBusy(groupName, isEnabled.booleanValue(), IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
                // The result is enriched with static information before it is returned, and the
                // false argument is passed through to updateWithStaticInformation.
                Enclosing_Instance.Enclosing_Instance.updateWithStaticInformation(result, false);
                // The returned object is the same one that updateWithStaticInformation received,
                // so checkAndExecute gets the updated result.
                return result;
            }
        }
    }

    /// <summary>
    /// Exports the instrumentation for each label in a list, then closes the notification callback
    /// once the loop is done.
    /// </summary>
    private class AnonymousClassExecuteWithCallback33 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        private ListGlue labels;
        /// <summary>
        /// This callback is not passed to exportInstrumentation. It is only cast to Callback and
        /// closed at the end of execute().
        /// </summary>
        private DynamicDirectivesNotification callback;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(ListGlue labels, DynamicDirectivesNotification callback, AgentDynamicInstrumentationBean enclosingInstance) {
            this.labels = labels;
            this.callback = callback;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        internal AnonymousClassExecuteWithCallback33(ListGlue labels, DynamicDirectivesNotification callback, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            InitBlock(labels, callback, enclosingInstance);
        }
        protected internal override void execute(IDynamicInstrumentationListener listener) {
            // Each label gets its own wrapping listener that shares this iterator, so the wrapper
            // can see whether more labels remain after the one being exported.
            IteratorGlue i = ((CollectionGlue) labels).iterator();
            // An empty label list skips the loop entirely: nothing is exported and no result is
            // delivered, but the callback is still closed.
            while (i.hasNext()) {
                // The wrapper is built before i.next() is called, but it holds the iterator
                // itself, not a snapshot. By the time a result is delivered, the iterator has
                // already moved past the current label, so hasNext() answers "is there a later
                // label".
                IDynamicInstrumentationListener anonymousClassIDynamicInstrumentationListener = new AnonymousClassIDynamicInstrumentationListener(i, listener, this);
                // This call moves the shared iterator forward, so the wrapper's hasNext() check
                // looks past the current label. If a label is not a String, the cast throws here,
                // outside the try block, and execute() ends before the callback is closed.
                String label = (String)i.next();
                // A failure on one label is logged and the loop moves on to the next label, so one
                // bad label does not stop the export of the rest. That label then delivers no
                // result, so if it was the last label the listener may never see a lastResult of
                // true.
                try {
                    // The wrapper is passed instead of the caller's listener, so each result can
                    // be marked as not last before it is forwarded.
                    Enclosing_Instance.exportInstrumentation(anonymousClassIDynamicInstrumentationListener, label);
                } catch (System.Exception e) {
                    // The error level records only the message, and the exception with its stack
                    // trace goes to the debug level.
                    Enclosing_Instance.getLog().error(kModule, "Unexpected error when executing export instrumentation");
                    Enclosing_Instance.getLog().debug(kModule, "Unexpected error when executing export instrumentation", e);
                }
            }
            ((Callback) callback).close();
        }

        /// <summary>
        /// Sits between exportInstrumentation and the caller's listener for one label. It changes
        /// only the lastResult flag and forwards everything else.
        /// </summary>
        private class AnonymousClassIDynamicInstrumentationListener : IDynamicInstrumentationListener {
            /// <summary>
            /// The same iterator object as the loop in execute(), not a copy. Its position when a
            /// result is delivered decides whether the flag is cleared.
            /// </summary>
            private IteratorGlue i;
            /// <summary>
            /// The caller's listener. Every result, changed or not, ends up there.
            /// </summary>
            private IDynamicInstrumentationListener listener;
            private AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback33 enclosingInstance;

            public AnonymousClassIDynamicInstrumentationListener(IteratorGlue i, IDynamicInstrumentationListener listener, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback33 enclosingInstance) {
                InitBlock(i, listener, enclosingInstance);
            }
            private void InitBlock(IteratorGlue i, IDynamicInstrumentationListener listener, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback33 enclosingInstance) {
                this.i = i;
                this.listener = listener;
                this.enclosingInstance = enclosingInstance;
            }
            public AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback33 Enclosing_Instance {
                get {
                    return enclosingInstance;
                }
            }
            /// <summary>
            /// Every result of a label that is not the last in the list is forced to lastResult
            /// false, so the listener sees only the final label's results flagged as the end of the
            /// series. A null result is still passed through, just without the flag change.
            /// </summary>
            public virtual void deliverResult(DynamicInstrumentationResult result) {
                // For the last label, hasNext() is false and the flag set by exportInstrumentation
                // is left as it is. With labels ["a","b"], results for "a" are marked not-last and
                // those for "b" keep their own flag.
                if (result != null && i.hasNext()) {
                    result.setLastResult(BooleanGlue.kFalse);
                }
                // Forwarding happens for every call: null results, results for earlier labels and
                // results for the last label all reach the caller's listener.
                listener.deliverResult(result);
            }
        }
    }

    private partial class AnonymousClassExecuteWithCallback34 : AgentDynamicInstrumentationBean.ExecuteWithCallback {
        /// <summary>
        /// The reference passed in is kept, not a copy. Any later change the caller makes to that
        /// list is what will be seen when the list is read.
        /// </summary>
        private ListGlue labels;
        private AgentDynamicInstrumentationBean enclosingInstance;
        private void InitBlock(ListGlue labels, AgentDynamicInstrumentationBean enclosingInstance) {
            this.labels = labels;
            this.enclosingInstance = enclosingInstance;
        }
        public AgentDynamicInstrumentationBean Enclosing_Instance {
            get {
                return enclosingInstance;
            }
        }
        /// <summary>
        /// The labels list is only stored here. How it is used is defined wherever execute is
        /// overridden for this class.
        /// </summary>
        internal AnonymousClassExecuteWithCallback34(ListGlue labels, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, String Param2) : base(Param1, Param2) {
            // The bean and the list are set after base(Param1, Param2) returns, in the same order
            // as in the sibling classes.
            InitBlock(labels, enclosingInstance);
        }
    }
}
}

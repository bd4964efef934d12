/*
 * Serves the agent's dynamic instrumentation operations as remote calls answered through
 * callbacks. Each public operation builds a performance description string, only when a system
 * property is set, and passes its arguments to a generated ExecuteWithCallback helper whose
 * execute(callback) produces the returned Callback. Temporary instrumentation goes through
 * ExecuteTemporary subclasses: execute adds the instrumentation, and on success a Callback is
 * attached whose closing schedules a rollback on a heartbeat, which is retried while the bean
 * reports busy. Fan-out instrumentation finds exactly one existing instrumentation by resource
 * name and adds a blame point tracer for each method call that matches a pattern. The
 * temporary-instrumentation heartbeat is static and is created by the first setAgent call.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.agent.transformer.@dynamic.helpers;
using com.melsabex.introscope.agent.transformer.@dynamic.helpers.remote;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.@base;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.heartbeat.zero;
using System;
using System.Collections.Generic;
using System.Text;

namespace com.melsabex.introscope.autoprobe.@dynamic
{

	/// <summary> AgentDynamicInstrumentationBean</summary>

	public partial class AgentDynamicInstrumentationBean : AAgentRemoteBean, IAgentDynamicInstrumentationServiceWithCallbacks, IMessageService
	{

		/// <summary>
		/// Runs once per type before any instance or static member is used, so every bean shares
		/// these module names, flags and the thread-local counter.
		/// </summary>
		static AgentDynamicInstrumentationBean()
		{
			DYNAMIC_BLAME_POINT_TRACER = IDynamicInstrumentationService_Fields.kDynamicBlamePointTracer;
			kModule = new Module("DynamicInstrumentation");
			kPerformanceModule = new Module("DynamicInstrumentation.Performance");
			fIsInstrumentationAvailable = true;
			// Only the presence of the property counts, not its value; when it is absent every
			// getPerformanceDescription overload returns null without building any text.
			fIsPerformanceDebugEnabled = (SystemGlue.getProperty("introscope.agent.remoteagentdynamicinstrumentation.performancedata.enabled") != null);
			// Each thread gets its own counter, and its first read on that thread yields zero.
			kBusyReentrancy = new AnonymousClassThreadLocal();
		}

		/// <summary>
		/// Thread-local whose initialValue supplies a fresh IntegerGlue of 0 the first time a
		/// thread reads it.
		/// </summary>
		internal class AnonymousClassThreadLocal : ThreadLocalGlue 
		{
			protected override object initialValue()
			{
				return new IntegerGlue(0);
			}
		}

		/// <summary> getPackagesOrAssemblies - returning the list of packages or assemblies to instrument dynamically
		/// </summary>
		public virtual Callback getPackagesOrAssemblies(DynamicInstrumentationNotification callback)
		{
			// inputParams is null unless performance debugging is enabled, so the helper must
			// accept a null description.
			String inputParams = getPerformanceDescription("getPackagesOrAssemblies");
			return new AnonymousClassExecuteWithCallback26(this, this, inputParams).execute(callback);
		}

		/// <summary>
		/// Handler that ignores the target, method and arguments and answers every call with a new
		/// result of status 106 carrying the
		/// AGENT_INSTRUMENTATION_TRANSFORMER_OR_ITS_SERVICER_ARE_NOT_SET cause.
		/// </summary>
		private class AnonymousClassInvocationHandler : InvocationHandlerGlue
		{
			public AnonymousClassInvocationHandler(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private AgentDynamicInstrumentationBean enclosingInstance;
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			public virtual Object invoke(Object arg0, System.Reflection.MethodInfo arg1, Object[] arg2)
			{
				return new DynamicInstrumentationResult(106).setVerboseCause(AGENT_INSTRUMENTATION_TRANSFORMER_OR_ITS_SERVICER_ARE_NOT_SET);
			}
		}

		/// <summary>
		/// Handler that returns the same HashMapGlue on every call, so all callers share one map
		/// per handler and see each other's changes to it.
		/// </summary>
		private class AnonymousClassInvocationHandler1 : InvocationHandlerGlue
		{
			public AnonymousClassInvocationHandler1(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private AgentDynamicInstrumentationBean enclosingInstance;
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}

			private HashMapGlue map = new HashMapGlue();

			public virtual Object invoke(Object arg0, System.Reflection.MethodInfo arg1, Object[] arg2)
			{
				return map;
			}
		}


		/// <summary> makePermanent</summary>
		public virtual Callback makePermanent(InstrumentationInfoNotification callback, String labelName)
		{
			String inputParams = getPerformanceDescription("makePermanent", labelName);
			// labelName is captured in the helper's constructor, so the deferred work uses the
			// value passed to this call.
			return new AnonymousClassExecuteWithCallback27(labelName, this, this, inputParams).execute(callback);
		}

		/// <summary> removeInstrumentation - Optimized for performance</summary>
		public virtual Callback removeInstrumentation(InstrumentationInfoNotification callback, String methodPattern, String classPattern, String resourceName, String tracerType, String groupName)
		{
			String inputParams = this.getPerformanceDescription("removeInstrumentation", methodPattern, classPattern, resourceName, tracerType, groupName);
			// All five patterns go into the description and into the helper in the same order, so
			// the two argument lists must be changed together.
			return new AnonymousClassExecuteWithCallback28(methodPattern, classPattern, resourceName, tracerType, groupName, this, this, inputParams).execute(callback);
		}

		/// <summary> removeInstrumentation - Optimized for performance</summary>
		public virtual Callback removeInstrumentation(InstrumentationInfoNotification callback, String labelName)
		{
			String inputParams = this.getPerformanceDescription("removeInstrumentation", labelName);
			return new AnonymousClassExecuteWithCallback29(labelName, this, this, inputParams).execute(callback);
		}

		/// <summary> saveGroups
		/// 
		/// </summary>
		public virtual Callback saveGroups(GroupInstrumentationInfoNotification callback)
		{
			String inputParams = this.getPerformanceDescription("saveGroups");
			return new AnonymousClassExecuteWithCallback30(this, this, inputParams).execute(callback);
		}

		/// <summary> setGroupEnabledStatus
		/// 
		/// </summary>
		public virtual Callback setGroupEnabledStatus(GroupInstrumentationInfoNotification callback, String groupName, BooleanGlue isEnabled)
		{
			String inputParams = this.getPerformanceDescription("setGroupEnabledStatus", groupName, isEnabled.ToString());
			// isEnabled.ToString() runs before the performance check, so a null isEnabled throws
			// here even when performance debugging is off.
			return new AnonymousClassExecuteWithCallback31(groupName, isEnabled, this, this, inputParams).execute(callback);
		}

		/// <summary> setGroupEnabledStatus
		/// 
		/// </summary>
		public virtual Callback setGroupEnabledStatus(GroupInstrumentationInfoNotification callback, MapGlue groupNamesWithStatus)
		{
			// The map's entry set is read only inside the description overload, and only when
			// performance debugging is enabled.
			String inputParams = this.getPerformanceDescription("setGroupEnabledStatus", groupNamesWithStatus);
			return new AnonymousClassExecuteWithCallback32(groupNamesWithStatus, this, this, inputParams).execute(callback);
		}

		/// <summary>
		/// Internal wrapper so nested classes such as ExecuteTemporary can reach the bean's post
		/// office when they build a Callback.
		/// </summary>
		internal virtual PostOffice getMyPostOffice()
		{
			return getPostOffice();
		}

		/// <summary> Returns the directiveString for this type combination.</summary>
		private int getDirectiveType(bool isConditional, bool isInheriting)
		{
			// The starting -1 is always overwritten, because each of the four branches assigns a
			// directive constant.
			int retVal = - 1;
			// Example: isConditional true and isInheriting false selects
			// kTracerConditionalDirectiveType, while both false selects the plain
			// kTracerDirectiveType.
			if (isConditional)
			{
				if (isInheriting)
				{
					retVal = IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalInheritDirectiveType;
				}
				else
				{
					retVal = IDynamicInstrumentationImplementationConstants_Fields.kTracerConditionalDirectiveType;
				}
			}
			else if (isInheriting)
			{
				retVal = IDynamicInstrumentationImplementationConstants_Fields.kTracerInheritDirectiveType;
			}
			else
			{
				retVal = IDynamicInstrumentationImplementationConstants_Fields.kTracerDirectiveType;
			}
			return retVal;
		}

		/// <summary> exportInstrumentation</summary>
		public virtual Callback exportInstrumentation(DynamicDirectivesNotification callback, ListGlue labels)
		{
			String inputParams = getPerformanceDescription("exportInstrumentation", labels);
			// The callback goes to the helper's constructor as well as to execute, so the helper
			// can use it while it builds the export.
			return new AnonymousClassExecuteWithCallback33(labels, callback, this, this, inputParams).execute(callback);
		}

		/// <summary> removeInstrumentation - Optimized for performance</summary>
		public virtual Callback removeInstrumentation(InstrumentationInfoNotification callback, ListGlue labels)
		{
			String inputParams = getPerformanceDescription("removeInstrumentation", labels);
			return new AnonymousClassExecuteWithCallback34(labels, this, this, inputParams).execute(callback);
		}

		private GroupInstrumentationInfoResult executeSetGroupDirective(String groupName, bool isEnabled, int status)
		{
			// The service does the actual group change, and the result it returns is passed on to
			// the caller.
			GroupInstrumentationInfoResult setGroupDirectiveResult = getDynamicInstrumentationService().setGroupDirective(groupName, isEnabled, status);

			// The result is filled in place with static information before it is returned, with
			// false passed as the second argument.
			updateWithStaticInformation(setGroupDirectiveResult, false);

			return setGroupDirectiveResult;
		}

		private static String getPerformanceDescription(String @string)
		{
			// Each short overload wraps its arguments in an array only when performance debugging
			// is enabled; otherwise it returns null and allocates nothing.
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[0]) : null;
		}

		private static String getPerformanceDescription(String @string, String arg1)
		{
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[]{arg1}) : null;
		}

		private static String getPerformanceDescription(String @string, MapGlue arg1)
		{
			// The entry set of the map is turned into one array and passed as a single element, so
			// the description gets one argument slot rather than one per entry.
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new Object[]{((CollectionGlue)(arg1.entrySet())).toArray()}) : null;
		}

		private static String getPerformanceDescription(String @string, ListGlue arg1)
		{
			// The list is wrapped the same way as the map, as one array element inside the
			// argument array.
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new Object[]{((CollectionGlue)arg1).toArray()}) : null;
		}

		private static String getPerformanceDescription(String @string, String arg1, String arg2)
		{
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[]{arg1, arg2}) : null;
		}

		private static String getPerformanceDescription(String @string, String arg1, String arg2, String arg3)
		{
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[]{arg1, arg2, arg3}) : null;
		}

		/// <summary>
		/// The five-to-eight argument overloads are instance methods while the shorter ones are
		/// static, but all of them produce the same format.
		/// </summary>
		private String getPerformanceDescription(String @string, String arg1, String arg2, String arg3, String arg4, String arg5)
		{
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[]{arg1, arg2, arg3, arg4, arg5}) : null;
		}

		private String getPerformanceDescription(String @string, String arg1, String arg2, String arg3, String arg4, String arg5, String arg6)
		{
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[]{arg1, arg2, arg3, arg4, arg5, arg6}) : null;
		}

		private String getPerformanceDescription(String @string, String arg1, String arg2, String arg3, String arg4, String arg5, String arg6, String arg7)
		{
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[]{arg1, arg2, arg3, arg4, arg5, arg6, arg7}) : null;
		}

		private String getPerformanceDescription(String @string, String arg1, String arg2, String arg3, String arg4, String arg5, String arg6, String arg7, String arg8)
		{
			return fIsPerformanceDebugEnabled ? getPerformanceDescription(@string, new String[]{arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8}) : null;
		}

		private static String getPerformanceDescription(String @string, Object[] strings)
		{
			// Every description starts with room for 2048 characters.
			StringBuilder stringBuffer = new StringBuilder(2048);
			stringBuffer.Append(@string).Append("(");
			// Every element except the last is followed by ", ", and the last one closes the
			// parenthesis. Example: ("f", ["a","b"]) gives "f(a, b)", and an empty array gives
			// "f()".
			for (int i = 0; i < strings.Length - 1; i++)
			{
				// A null element adds no text here, so it shows up as an empty slot between the
				// separators.
				stringBuffer.Append(strings[i]).Append(", ");
			}
			if (strings.Length >= 1)
			{
				stringBuffer.Append(strings[strings.Length - 1]).Append(")");
			}
			else
			{
				stringBuffer.Append(")");
			}
			return stringBuffer.ToString();
		}

		public override void setAgent(IAgent agent)
		{
			// The base class stores the agent first, because the heartbeat below reads its thread
			// factory, feedback and localizer through getAgent().
			base.setAgent(agent);
			// The heartbeat is static, so only the first setAgent across all instances creates and
			// starts it; later calls reuse it.
			if (kTempInstrumentationHeartbeat == null)
			{
				kTempInstrumentationHeartbeat = new IntervalHeartbeat("Temp Instrumentation Queue", getAgent().IAgent_getAgentThreadFactory(), getAgent().IAgent_getModuleFeedback(), getAgent().IAgent_getStringLocalizer());
				kTempInstrumentationHeartbeat.start();
			}
		}

		/// <summary>
		/// Template for temporary instrumentation. A subclass supplies execute, which applies the
		/// change, and rollback, which undoes it; executeTemporary runs execute and attaches a
		/// closing callback only when the result is not an error.
		/// </summary>
		private abstract class ExecuteTemporary
		{
			internal abstract DynamicInstrumentationResult execute();

			internal abstract void  rollback();

			internal virtual DynamicInstrumentationResult executeTemporary(AgentDynamicInstrumentationBean parent)
			{
				// parent must be set before execute and before any later rollback, because
				// removeInstrumentationByLineNumber logs and removes through it.
				this.parent = parent;
				DynamicInstrumentationResult result = execute();
				// An error result gets no callback, so nothing will ever be rolled back for it.
				if (!result.isError())
				{
					ICallback iCallback = new AnonymousClassICallback(parent, this);
					// The callback is registered with the bean's post office under the ICallback
					// interface, with this instance's rollback reachable through iCallback.
					Callback instrumentationCallback = new Callback(parent.getMyPostOffice(), typeof(ICallback), iCallback);
					result.setCallback(instrumentationCallback);
				}
				return result;
			}

			/// <summary>
			/// Callback payload that, when closing is called, schedules the rollback of its
			/// ExecuteTemporary instead of running it on the calling thread.
			/// </summary>
			private class AnonymousClassICallback : ICallback, IMessagePipeData
			{
				public AnonymousClassICallback(AgentDynamicInstrumentationBean parent, ExecuteTemporary enclosingInstance)
				{
					InitBlock(parent, enclosingInstance);
				}
				private void  InitBlock(AgentDynamicInstrumentationBean parent, ExecuteTemporary enclosingInstance)
				{
					this.parent = parent;
					this.enclosingInstance = enclosingInstance;
				}
				private AgentDynamicInstrumentationBean parent;
				private ExecuteTemporary enclosingInstance;
				public ExecuteTemporary Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}

				}
				public virtual void  closing()
				{

					// Falls back to the agent's config heartbeat when the static heartbeat has not
					// been created yet because no setAgent has run.
					IntervalHeartbeat heartBeat = AgentDynamicInstrumentationBean.kTempInstrumentationHeartbeat;
					if (heartBeat == null)
					{
						heartBeat = Enclosing_Instance.parent.getAgent().IAgent_getConfigHeartbeat();
					}
					// The behavior is built here and not stored; the current time is appended to
					// its name.
					new AnonymousClassWaitAndExecuteBehavior(parent, this, heartBeat, 100L, "Rolling Back Temporary Intrumentation" + SystemGlue.currentTimeMillis());
				}

				private class AnonymousClassWaitAndExecuteBehavior : WaitAndExecuteBehavior
				{
					private void  InitBlock(AgentDynamicInstrumentationBean parent, AnonymousClassICallback enclosingInstance)
					{
						this.parent = parent;
						this.enclosingInstance = enclosingInstance;
					}
					private AgentDynamicInstrumentationBean parent;
					private AnonymousClassICallback enclosingInstance;
					public AnonymousClassICallback Enclosing_Instance
					{
						get
						{
							return enclosingInstance;
						}

					}
					internal AnonymousClassWaitAndExecuteBehavior(AgentDynamicInstrumentationBean parent, AnonymousClassICallback enclosingInstance, IntervalHeartbeat Param1, long Param2, String Param3):base(Param1, Param2, Param3)
					{
						InitBlock(parent, enclosingInstance);
					}
					/// <summary>
					/// Returns true once the rollback has run or has thrown, and false when the
					/// bean is busy, so that case is left to a later attempt.
					/// </summary>
					protected override bool execute()
					{
						try
						{
							// Rolls back only when isNotBusy(false) reports the bean free.
							if (Enclosing_Instance.Enclosing_Instance.parent.isNotBusy(false))
							{
								Enclosing_Instance.Enclosing_Instance.rollback();
								return true;
							}
						}
						catch (Exception t)
						{
							// A failed rollback is logged as an error, with the exception kept for
							// the debug log, and then returns true like a completed one.
							Enclosing_Instance.Enclosing_Instance.parent.getLog().error(kModule, "Unable to remove Temporary instrumentation on callback closing");
							Enclosing_Instance.Enclosing_Instance.parent.getLog().debug(kModule, "Unable to remove Temporary instrumentation on callback closing", t);
							return true;
						}
						finally
						{
							// decreaseBusy runs on every path, whether the rollback ran, threw or
							// was skipped because the bean was busy.
							Enclosing_Instance.Enclosing_Instance.parent.decreaseBusy();
						}
						return false;
					}
				}
			}

			/// <summary>
			/// Removes one temporary instrumentation by its line number, class and method. If a
			/// class name, method name or descriptor cannot be parsed, the exception is swallowed
			/// with no log and that item stays in place.
			/// </summary>
			internal protected virtual void  removeInstrumentationByLineNumber(InstrumentationInfo info)
			{
				try
				{
					// The cast assumes every info passed in is an AbstractInstrumentationInfo,
					// because only that type exposes the line number.
					int lineNumber = ((AbstractInstrumentationInfo)info).getLineNumber();
					IClassName className = com.melsabex.util.classfile.dotnet.ClassName.getClassName(info.getClassName());
					IMethodName methodName = com.melsabex.util.classfile.dotnet.MethodName.getMethodName(info.getMethodName());
					parent.getLog().verbose(kModule, "Temporary instrumentation for class " + className + " is being removed");
					// The removal is delegated to the bean, and the status it reports is only
					// logged at verbose level.
					InstrumentationInfoResult removedResult = parent.removeTemporaryInstrumentation(lineNumber, className, methodName);
					parent.getLog().verbose(kModule, "Temporary instrumentation for class " + className + " has been removed: " + removedResult.getStatus());
				}
				catch (InvalidClassNameException)
				{
				}
				catch (InvalidMethodDescriptorException)
				{
				}
				catch (InvalidMethodNameException)
				{
				}
			}

			private AgentDynamicInstrumentationBean parent;
		}

		/// <summary>
		/// Temporary instrumentation by method pattern, class pattern and resource name. Its
		/// rollback removes every info the add returned, one at a time.
		/// </summary>
		private class AnonymousClassExecuteTemporary : ExecuteTemporary
		{
			public AnonymousClassExecuteTemporary(String methodPattern, String classPattern, String resourceName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(methodPattern, classPattern, resourceName, enclosingInstance);
			}
			private void  InitBlock(String methodPattern, String classPattern, String resourceName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.enclosingInstance = enclosingInstance;
			}
			private String methodPattern;
			private String classPattern;
			private String resourceName;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			/// <summary>
			/// Holds the add result so a later rollback knows what to remove; it stays null until
			/// execute runs.
			/// </summary>
			internal InstrumentationInfoResult resultOfInstrumentation;
			internal override DynamicInstrumentationResult execute()
			{
				resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
				return resultOfInstrumentation;
			}

			internal override void  rollback()
			{
				// The null and error checks make rollback do nothing if execute never ran or
				// failed.
				if (resultOfInstrumentation != null && !resultOfInstrumentation.isError())
				{
					IteratorGlue itr = ((CollectionGlue)(resultOfInstrumentation.getInstrumentationInfos())).iterator();
					while (itr.hasNext())
					{
						InstrumentationInfo info = (InstrumentationInfo)itr.next();
						removeInstrumentationByLineNumber(info);
					}
				}
			}
		}

		/// <summary>
		/// Temporary instrumentation that also carries a tracer type and group name and passes null
		/// for both calling patterns. Its rollback removes only the first returned info.
		/// </summary>
		private class AnonymousClassExecuteTemporary1 : ExecuteTemporary
		{
			public AnonymousClassExecuteTemporary1(String methodPattern, String classPattern, String resourceName, String tracerType, String groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
			}
			private void  InitBlock(String methodPattern, String classPattern, String resourceName, String tracerType, String groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
			private String methodPattern;
			private String classPattern;
			private String resourceName;
			private String tracerType;
			private String groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			internal InstrumentationInfoResult resultOfInstrumentation;
			internal override DynamicInstrumentationResult execute()
			{
				resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
				return resultOfInstrumentation;
			}

			internal override void  rollback()
			{
				// There is no null check, so rollback depends on execute having run;
				// executeTemporary only creates a callback after a successful execute.
				if (!resultOfInstrumentation.isError())
				{
					// Only index 0 is removed, so any further infos in the result are left in
					// place.
					InstrumentationInfo info = (InstrumentationInfo)resultOfInstrumentation.getInstrumentationInfos().getValue(0);
					removeInstrumentationByLineNumber(info);
				}
			}
		}

		/// <summary>
		/// Fan-out instrumentation. It reads the group, label and resource name from one existing
		/// instrumentation and adds a blame point tracer for each method call that matches the
		/// method pattern and class patterns.
		/// </summary>
		private class AnonymousClassExecuteInstrumentationWithClassNames : ExecuteInstrumentationWithClassNames, CommonExecute
		{
			public AnonymousClassExecuteInstrumentationWithClassNames(String methodPattern, String actualClassPattern, String resourceName, int status, String classPatterns, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(methodPattern, actualClassPattern, resourceName, status, classPatterns, enclosingInstance);
			}
			private void  InitBlock(String methodPattern, String actualClassPattern, String resourceName, int status, String classPatterns, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.actualClassPattern = actualClassPattern;
				this.resourceName = resourceName;
				this.status = status;
				this.classPatterns = classPatterns;
				this.enclosingInstance = enclosingInstance;
			}
			private String methodPattern;
			private String actualClassPattern;
			private String resourceName;
			private int status;
			private String classPatterns;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
			{
				// Collects only the successful adds, and starts with status 0, which is the status
				// returned even if no add succeeds.
				InstrumentationInfoResult resultOfFans = new InstrumentationInfoResult(0);
				// find with name and tracer type, 
				InstrumentationInfoResult resultOfSearch = Enclosing_Instance.getInstrumentationInfo(methodPattern, actualClassPattern);

				ListGlue infos = resultOfSearch.getInstrumentationInfoByResourceName(resourceName);
				// Exactly one match is required; zero or several infos for the resource name
				// return status 105 and add nothing.
				if (((CollectionGlue)infos).size() != 1)
				{
					return new InstrumentationInfoResult(105);
				}
				InstrumentationInfo info = ((InstrumentationInfo)infos.getValue(0));

				String groupName = ((AbstractInstrumentationInfo)info).getGroupName();
				// A null or empty group falls back to the default group.
				if (groupName == null || groupName.Equals(""))
				{
					groupName = IDynamicInstrumentationImplementationConstants_Fields.kDefaultGroup;
				}
				String labelName = ((AbstractInstrumentationInfo)info).getLabelName();
				// A label of "" or "Undefined" is replaced by the bean's temporary label, while a
				// null label stays null.
				if (labelName != null && (labelName.Equals("") || labelName.Equals("Undefined")))
				{
					labelName = Enclosing_Instance.getTemporaryLabel();
				}
				// The original tracer type has no effect, because getDynamicChildType always
				// returns DYNAMIC_BLAME_POINT_TRACER.
				String dynamicTracerType = this.getDynamicChildType(info.getTracerType());
				String resourceNameToUse = getResourceName(resourceName);
				// Temporary adds get the temporary prefix in front of the suffixed resource name.
				if (status == IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag)
				{
					resourceNameToUse = kTemporaryInstrumentationPrefix + resourceNameToUse;
				}

				// Each calling pair is instrumented with the original method and class patterns
				// recorded as its caller, and a failed add is skipped without a log.
				MethodCallsResult methodsToInstrument = Enclosing_Instance.getMethodCalls(methodPattern, classPatterns);
				IteratorGlue itr = methodsToInstrument.getMethodCalls().iterator();
				while (itr.hasNext())
				{
					DynamicInstrumentationResult.ClassMethodPair pair = (DynamicInstrumentationResult.ClassMethodPair)itr.next();
					String aMethod = ((DynamicInstrumentationResult.SimpleClassMethodPair)pair).getMethodSignature();
					String aClass = ((DynamicInstrumentationResult.SimpleClassMethodPair)pair).getClassName();
					InstrumentationInfoResult resultOfTheFansAddInstrumentation = Enclosing_Instance.addInstrumentation(aMethod, aClass, methodPattern, actualClassPattern, resourceNameToUse, dynamicTracerType, groupName, labelName, status);
					if (!resultOfTheFansAddInstrumentation.isError())
					{
						resultOfFans.addIntrumentationInfo(resultOfTheFansAddInstrumentation.getInstrumentationInfos());
					}
				}
				return resultOfFans;
			}
			/// <summary>
			/// Appends a suffix chosen by which placeholders the name holds. Example:
			/// "Backend|{method}" has {method} but not {classname}, so
			/// CALLED_IN_CLASSNAME_ADDED_BY_DI is appended.
			/// </summary>
			private String getResourceName(String resourceName)
			{
				// A null resourceName throws here; the exactly-one check in execute does not guard
				// against it.
				bool hasClassInName = resourceName.IndexOf("{classname}") >= 0;
				bool hasMethodInName = resourceName.IndexOf("{method}") >= 0;
				String format = this.getFormatter(hasClassInName, hasMethodInName);
				return resourceName + format;
			}
			private String getFormatter(bool hasClass, bool hasMethod)
			{
				// Both placeholders give CALLED_ADDED_BY_DI, only {method} gives
				// CALLED_IN_CLASSNAME_ADDED_BY_DI, only {classname} gives
				// METHOD_CALLED_ADDED_BY_DI, and neither gives ADDED_BY_DI.
				if (hasMethod)
				{
					if (hasClass)
					{
						return CALLED_ADDED_BY_DI;
					}
				}
				if (hasMethod)
				{
					return CALLED_IN_CLASSNAME_ADDED_BY_DI;
				}
				if (hasClass)
				{
					return METHOD_CALLED_ADDED_BY_DI;
				}
				return ADDED_BY_DI;
			}
			private String getDynamicChildType(String tracerType)
			{
				return AgentDynamicInstrumentationBean.DYNAMIC_BLAME_POINT_TRACER;
			}
		}

		private partial class AnonymousClassExecuteInstrumentationWithClassNames1 : ExecuteInstrumentationWithClassNames, CommonExecute
		{
			private String resourceName;
			private String tracerType;
			private String groupName;
			private int status;
			private AgentDynamicInstrumentationBean enclosingInstance;
			/// <summary>
			/// Captures the resource name, tracer type, group name, status and enclosing bean into
			/// the fields above for later use by this instance.
			/// </summary>
			public AnonymousClassExecuteInstrumentationWithClassNames1(String resourceName, String tracerType, String groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(resourceName, tracerType, groupName, status, enclosingInstance);
			}
		}
	}
}

/*
 * Most of the nested classes here are small command objects for the instrumentation bean. Each one
 * stores the arguments it was built with and a reference back to the bean, and its execute method
 * forwards those arguments to the bean's dynamic instrumentation service or code introspection
 * service, returning a DynamicInstrumentationResult. ExecuteInstrumentationWithClassNames commands
 * are handed two ClassMethodName values, one for the target method and one for the calling method;
 * the other commands take no arguments. ExecuteWithCallback is the asynchronous path: it wraps a
 * BaseDINotification in a listener, hands back a Callback bound to the bean's post office, and has
 * a subclass run a command through checkAndExecute and push the result to that listener. The
 * ExecuteTemporary commands keep the result of their add so that rollback can find and remove what
 * was added.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
namespace com.melsabex.introscope.autoprobe.dynamic
{
	public partial class AgentDynamicInstrumentationBean : com.melsabex.introscope.agent.beans.AAgentRemoteBean, com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IAgentDynamicInstrumentationServiceWithCallbacks, com.melsabex.isengard.messageprimitives.service.IMessageService
	{
		private partial class AnonymousClassExecuteInstrumentationWithClassNames1 : AgentDynamicInstrumentationBean.ExecuteInstrumentationWithClassNames, AgentDynamicInstrumentationBean.CommonExecute
		{
			/// <summary>
			/// Copies the constructor arguments into fields so that execute can send them on with
			/// every call, together with the per-call class and method names.
			/// </summary>
			private void  InitBlock(string resourceName, string tracerType, string groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.status = status;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			/// <summary>
			/// Adds one instrumentation point for the resolved target method. The directive type
			/// depends on two things: whether a calling class was given, and whether the target is
			/// an interface or an abstract method.
			/// </summary>
			public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
			{
				// A null calling class name means no caller restriction was given, so
				// hasCallingClass is false. The calling names are still passed to
				// addInstrumentation below, and they may be null there.
				bool hasCallingClass = !(callingNames.getClassName() == null);
				bool isInterfaceOrAbstract = names.isInterface() || names.isAbstractMethod();
				// The mapping from these two flags to a directive type is left to the bean's
				// getDirectiveType. Example: a calling class is present and the target is a
				// concrete method, so the call is getDirectiveType(true, false).
				int directiveType = Enclosing_Instance.getDirectiveType(hasCallingClass, isInterfaceOrAbstract);
				
				// The status held by this command and the computed directiveType go to the service
				// together with the target names and the calling names, in that order.
				return Enclosing_Instance.getDynamicInstrumentationService().addInstrumentation(names.getClassName(), names.getMethodName(), resourceName, tracerType, groupName, status, directiveType, callingNames.getClassName(), callingNames.getMethodName());
			}
		}
		/// <summary>
		/// A temporary add that can be undone. execute records its result in a field, and rollback
		/// reads that field back, so rollback depends on execute having run first on the same
		/// instance.
		/// </summary>
		private class AnonymousClassExecuteTemporary2 : AgentDynamicInstrumentationBean.ExecuteTemporary
		{
			private string methodPattern;
			private string classPattern;
			private string callingMethodPattern;
			private string callingClassPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;
			/// <summary>
			/// Filled in by execute. rollback reads it to find the InstrumentationInfo that was
			/// created, and it stays null until execute has run.
			/// </summary>
			internal InstrumentationInfoResult resultOfInstrumentation;
			public AnonymousClassExecuteTemporary2(string methodPattern, string classPattern, string callingMethodPattern, string callingClassPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(methodPattern, classPattern, callingMethodPattern, callingClassPattern, resourceName, tracerType, groupName, enclosingInstance);
			}
			private void  InitBlock(string methodPattern, string classPattern, string callingMethodPattern, string callingClassPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.callingMethodPattern = callingMethodPattern;
				this.callingClassPattern = callingClassPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Goes through the bean's pattern-based addInstrumentation rather than calling the
			/// service directly. It passes the temporary flag, where the group directive command
			/// further down passes the preserved flag.
			/// </summary>
			internal override DynamicInstrumentationResult execute()
			{
				resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, callingMethodPattern, callingClassPattern, resourceName, tracerType, groupName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
				
				return resultOfInstrumentation;
			}
			/// <summary>
			/// Only a result that is not an error is undone. An error result means nothing was
			/// recorded, so there is nothing to remove.
			/// </summary>
			internal override void  rollback()
			{
				if (!resultOfInstrumentation.isError())
				{
					// Only the entry at index 0 of the returned infos is taken and passed on for
					// removal.
					InstrumentationInfo info = (InstrumentationInfo) resultOfInstrumentation.getInstrumentationInfos().getValue(0);
					removeInstrumentationByLineNumber(info);
				}
			}
		}
		/// <summary>
		/// Runs the PBD query on the service with a listener that was supplied from outside. The
		/// answer goes to that listener rather than back through the return value.
		/// </summary>
		private class AnonymousClassExecuteInstrumentationWithCallback : AgentDynamicInstrumentationBean.ExecuteInstrumentationWithCallback, AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private IDynamicInstrumentationListener listener;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentationWithCallback(IDynamicInstrumentationListener listener, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(listener, enclosingInstance);
			}
			private void  InitBlock(IDynamicInstrumentationListener listener, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.listener = listener;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public virtual void  executeWithCallbacks()
			{
				// The local is always true. It is passed as the third argument, and the second
				// argument is null.
				bool result = true;
				Enclosing_Instance.getDynamicInstrumentationService().getDynamicInstrumentationPBD(listener, null, result);
			}
			public virtual DynamicInstrumentationResult execute()
			{
				executeWithCallbacks();
				return null; // result is delivered to the callback, so don't return anything
			}
		}
		/// <summary>
		/// The base for operations that answer through a callback. The public execute builds the
		/// plumbing for the callback, and the protected abstract execute(listener) that subclasses
		/// provide does the actual work and delivers the result.
		/// </summary>
		internal abstract class ExecuteWithCallback
		{
			/// <summary>
			/// Set only by the two-argument constructor. The public execute dereferences it for the
			/// log, the post office and the agent, so instances made with the parameterless
			/// constructor leave it null.
			/// </summary>
			private AgentDynamicInstrumentationBean parent;
			/// <summary>
			/// The start time is stored on the instance so that the finally block can compute the
			/// elapsed time. It is written only while performance debugging is enabled.
			/// </summary>
			private long start;
			private string fPerformanceLogIdentifier;
			/// <summary>
			/// Implementations are expected to push their outcome through listener.deliverResult.
			/// The two subclasses below both obtain the result through checkAndExecute.
			/// </summary>
			protected internal abstract void execute(IDynamicInstrumentationListener listener);
			protected internal ExecuteWithCallback()
			{
			}
			
			protected internal ExecuteWithCallback(AgentDynamicInstrumentationBean parent, string logIdentifier)
			{
				this.parent = parent;
				fPerformanceLogIdentifier = logIdentifier;
			}
			/// <summary>
			/// The order of steps matters here. The listener and the returned Callback are both
			/// built before the subclass work runs, so if either construction throws,
			/// execute(listener) is never reached and the exception is turned into a
			/// ConnectionException.
			/// </summary>
			public virtual Callback execute(BaseDINotification callback)
			{
				if (fIsPerformanceDebugEnabled)
				{
					// The flag is checked again in finally. Example: with start = 1000 and finish
					// = 1042, the feedback line reads "Execute in 42 ms " followed by the log
					// identifier.
					start = SystemGlue.currentTimeMillis();
				}
				try
				{
					// The listener wraps the incoming notification and the bean's post office, and
					// the subclass uses it to return its result.
					IDynamicInstrumentationListener listener = new DynamicInstrumentationListener(parent.getLog(), kModule, parent.getMyPostOffice(), callback);
					ICallback dummy = new AnonymousClassICallback(this);
					// The Callback is what the caller gets back. It is registered on the post
					// office with the no-op ICallback defined below.
					Callback resultCallback = new Callback(parent.getMyPostOffice(), typeof(ICallback), dummy);
					execute(listener);
					return resultCallback;
				}
				catch (EndpointNotFoundException ex)
				{
					parent.getLog().error(kModule, "Cannot connect callback");
					throw new ConnectionException(ex);
				}
				catch (System.Exception ex)
				{
					parent.getLog().error(kModule, "Unexpected error in Dynamic Instrumentation Invocation");
					parent.getLog().debug(kModule, "Unexpected error in Dynamic Instrumentation Invocation", ex);
					throw new ConnectionException(ex);
				}
				finally
				{
					if (AgentDynamicInstrumentationBean.fIsPerformanceDebugEnabled)
					{
						long finish = SystemGlue.currentTimeMillis();
						parent.getAgent().IAgent_getModuleFeedback().debug(kPerformanceModule, "Execute in " + (finish - start) + " ms " + fPerformanceLogIdentifier);
					}
				}
			}
			/// <summary>
			/// An ICallback with no behaviour. It also implements IMessagePipeData, and its only
			/// member besides the back reference is an empty closing method.
			/// </summary>
			private class AnonymousClassICallback : ICallback, com.melsabex.isengard.messageprimitives.pipe.IMessagePipeData
			{
				private AgentDynamicInstrumentationBean.ExecuteWithCallback enclosingInstance;
				public AnonymousClassICallback(AgentDynamicInstrumentationBean.ExecuteWithCallback enclosingInstance)
				{
					InitBlock(enclosingInstance);
				}
				private void  InitBlock(AgentDynamicInstrumentationBean.ExecuteWithCallback enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}
				public AgentDynamicInstrumentationBean.ExecuteWithCallback Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}
				/// <summary>
				/// Intentionally empty. No work is needed when the pipe closes.
				/// </summary>
				public virtual void  closing()
				{
				}
			}
		}
		/// <summary>
		/// A callback operation that reports which tracers are supported, answering through the
		/// listener rather than returning a value.
		/// </summary>
		private class AnonymousClassExecuteWithCallback : AgentDynamicInstrumentationBean.ExecuteWithCallback
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal AnonymousClassExecuteWithCallback(AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1, Param2)
			{
				InitBlock(enclosingInstance);
			}
			
			/// <summary>
			/// Runs the inner command through the bean's checkAndExecute and forwards whatever
			/// result comes back to the listener, including a null result.
			/// </summary>
			protected internal override void  execute(IDynamicInstrumentationListener listener)
			{
				DynamicInstrumentationResult result = Enclosing_Instance.checkAndExecute(new AnonymousClassExecuteInstrumentation(this));
				listener.deliverResult(result);
			}
			private class AnonymousClassExecuteInstrumentation : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
			{
				private AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback enclosingInstance;
				public AnonymousClassExecuteInstrumentation(AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback enclosingInstance)
				{
					InitBlock(enclosingInstance);
				}
				private void  InitBlock(AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}
				public AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}
				
				/// <summary>
				/// Builds the result locally without calling any service. The tracer list always
				/// holds exactly one entry.
				/// </summary>
				public virtual DynamicInstrumentationResult execute()
				{
					DynamicInstrumentationResult response = null;
					response = new DynamicInstrumentationResult(0);
					ListGlue supportedTracers = new ArrayListGlue(); // backwards compatibility, for now, only add the DBP tracer
					supportedTracers.add(AgentDynamicInstrumentationBean.DYNAMIC_BLAME_POINT_TRACER);
					response.setAvailableTracers(supportedTracers);
					return response;
				}
			}
		}
		/// <summary>
		/// A callback operation that lists the classes matching packagePattern and delivers them to
		/// the listener.
		/// </summary>
		private class AnonymousClassExecuteWithCallback1 : AgentDynamicInstrumentationBean.ExecuteWithCallback
		{
			private string packagePattern;
			private AgentDynamicInstrumentationBean enclosingInstance;
			private void  InitBlock(string packagePattern, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.packagePattern = packagePattern;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal AnonymousClassExecuteWithCallback1(string packagePattern, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2) : base(Param1, Param2)
			{
				InitBlock(packagePattern, enclosingInstance);
			}
			
			/// <summary>
			/// packagePattern is handed on to the inner command, because the inner command has no
			/// access to this object's private field.
			/// </summary>
			protected internal override void  execute(IDynamicInstrumentationListener listener)
			{
				DynamicInstrumentationResult result = Enclosing_Instance.checkAndExecute(new AnonymousClassExecuteInstrumentation(packagePattern, this));
				listener.deliverResult(result);
			}
			private class AnonymousClassExecuteInstrumentation : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
			{
				private string packagePattern;
				private AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback1 enclosingInstance;
				public AnonymousClassExecuteInstrumentation(string packagePattern, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback1 enclosingInstance)
				{
					InitBlock(packagePattern, enclosingInstance);
				}
				private void  InitBlock(string packagePattern, AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback1 enclosingInstance)
				{
					this.packagePattern = packagePattern;
					this.enclosingInstance = enclosingInstance;
				}
				public AgentDynamicInstrumentationBean.AnonymousClassExecuteWithCallback1 Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}
				
				/// <summary>
				/// getClasses fills the sorted set that is passed in. The set is then attached to
				/// the result as its code collection, so an empty set is returned when nothing
				/// matches.
				/// </summary>
				public virtual DynamicInstrumentationResult execute()
				{
					SortedSetGlue classes = new TreeSetGlue();
					// The first Enclosing_Instance is the outer callback object and the second is
					// the bean that owns the introspection service.
					Enclosing_Instance.Enclosing_Instance.getCodeIntrospectionService().getClasses(packagePattern, classes);
					DynamicInstrumentationResult response = new DynamicInstrumentationResult(0);
					response.setCodeCollection(classes);
					return response;
				}
			}
		}
		/// <summary>
		/// Returns the service's isActive result without changing it.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public virtual DynamicInstrumentationResult execute()
			{
				DynamicInstrumentationResult result = Enclosing_Instance.getDynamicInstrumentationService().isActive();
				return result;
			}
		}
		/// <summary>
		/// Returns the service's current group directives as they are.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation1 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation1(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public virtual DynamicInstrumentationResult execute()
			{
				return Enclosing_Instance.getDynamicInstrumentationService().getGroupsDirectives();
			}
		}
		/// <summary>
		/// Asks the service to make the current group directives permanent and returns its result.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation2 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation2(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public virtual DynamicInstrumentationResult execute()
			{
				return Enclosing_Instance.getDynamicInstrumentationService().makePermanentGroupDirectives();
			}
		}
		/// <summary>
		/// Sets a single group directive by group name. The value of the boxed isEnabled is read
		/// when execute runs, not when the command is built.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation3 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private string groupName;
			private BooleanGlue isEnabled;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation3(string groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(groupName, isEnabled, enclosingInstance);
			}
			private void  InitBlock(string groupName, BooleanGlue isEnabled, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.groupName = groupName;
				this.isEnabled = isEnabled;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public virtual DynamicInstrumentationResult execute()
			{
				// Passes the preserved flag, whereas the temporary add above passes the temporary
				// flag.
				return Enclosing_Instance.executeSetGroupDirective(groupName, isEnabled.booleanValue(), IDynamicInstrumentationImplementationConstants_Fields.kPreservedInstrumentationFlag);
			}
		}
		private class AnonymousClassExecuteInstrumentationWithClassNames2 : AgentDynamicInstrumentationBean.ExecuteInstrumentationWithClassNames, AgentDynamicInstrumentationBean.CommonExecute
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentationWithClassNames2(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Reads the instrumentation info for the target class and method and ignores
			/// callingNames. The third argument is always false.
			/// </summary>
			public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
			{
				return Enclosing_Instance.getDynamicInstrumentationService().getInstrumentationInfo(names.getClassName(), names.getMethodName(), false);
			}
		}
		/// <summary>
		/// Looks up method calls by resource name alone.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation4 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private string resourceName;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation4(string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(resourceName, enclosingInstance);
			}
			private void  InitBlock(string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.resourceName = resourceName;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public virtual DynamicInstrumentationResult execute()
			{
				return Enclosing_Instance.getDynamicInstrumentationService().getMethodCalls(resourceName);
			}
		}
		private class AnonymousClassExecuteInstrumentationWithClassNames3 : AgentDynamicInstrumentationBean.ExecuteInstrumentationWithClassNames, AgentDynamicInstrumentationBean.CommonExecute
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentationWithClassNames3(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Looks up method calls by the target class and method and ignores callingNames.
			/// </summary>
			public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
			{
				return Enclosing_Instance.getDynamicInstrumentationService().getMethodCalls(names.getClassName(), names.getMethodName());
			}
		}
		private class AnonymousClassExecuteInstrumentation5 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private string classPattern;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation5(string classPattern, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(classPattern, enclosingInstance);
			}
			private void  InitBlock(string classPattern, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.classPattern = classPattern;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			/// <summary>
			/// Every element returned by getMethods is cast to SimpleClassMethodPair. An element of
			/// any other ClassMethodPair type would make the cast throw an InvalidCastException.
			/// </summary>
			public virtual DynamicInstrumentationResult execute()
			{
				// Do a version control translation from assemblies to classes for Agent Backwards compatibility
				SortedSetGlue returnClassMethodPairs = new TreeSetGlue();
				Enclosing_Instance.getCodeIntrospectionService().getMethods(classPattern, returnClassMethodPairs);
				SortedSetGlue convertedToJava = new TreeSetGlue();
				
				IteratorGlue iter = returnClassMethodPairs.iterator();
				DynamicInstrumentationResult.ClassMethodPair curItem;
				while (iter.hasNext())
				{
					curItem = (DynamicInstrumentationResult.ClassMethodPair) iter.next();
					// Each pair is copied into a new SimpleClassMethodPair built from its class
					// name and method signature, and the copy goes into a second sorted set. A
					// copy that equals one already in that set is not added again.
					convertedToJava.add(new DynamicInstrumentationResult.SimpleClassMethodPair(((DynamicInstrumentationResult.SimpleClassMethodPair) curItem).getClassName(), ((DynamicInstrumentationResult.SimpleClassMethodPair) curItem).getMethodSignature()));
				}
				DynamicInstrumentationResult response = new DynamicInstrumentationResult(0);
				response.setCodeCollection(convertedToJava);
				return response;
			}
		}
		private class AnonymousClassExecuteInstrumentation6 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation6(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			/// <summary>
			/// Gathers every package or assembly that the introspection service reports into a
			/// sorted set and returns it as the code collection.
			/// </summary>
			public virtual DynamicInstrumentationResult execute()
			{
				SortedSetGlue returnClassMethodPairs = new TreeSetGlue();
				Enclosing_Instance.getCodeIntrospectionService().getPackagesOrAssemblies(returnClassMethodPairs);
				DynamicInstrumentationResult response = new DynamicInstrumentationResult(0);
				response.setCodeCollection(returnClassMethodPairs);
				return response;
			}
		}
		private class AnonymousClassExecuteInstrumentationWithClassNames4 : AgentDynamicInstrumentationBean.ExecuteInstrumentationWithClassNames, AgentDynamicInstrumentationBean.CommonExecute
		{
			private string resourceName;
			private string tracerType;
			private string groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentationWithClassNames4(string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(resourceName, tracerType, groupName, enclosingInstance);
			}
			private void  InitBlock(string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Removes the instrumentation that matches the target names and the stored resource,
			/// tracer and group values. callingNames is ignored and strict mode is always on.
			/// </summary>
			public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
			{
				bool strictMode = true;
				return Enclosing_Instance.getDynamicInstrumentationService().removeInstrumentation(names.getClassName(), names.getMethodName(), resourceName, tracerType, groupName, strictMode);
			}
		}
		private class AnonymousClassExecuteInstrumentation7 : AgentDynamicInstrumentationBean.ExecuteInstrumentation, AgentDynamicInstrumentationBean.CommonExecute
		{
			private int lineNumber;
			private IClassName className;
			private IMethodName methodName;
			private AgentDynamicInstrumentationBean enclosingInstance;
			public AnonymousClassExecuteInstrumentation7(int lineNumber, IClassName className, IMethodName methodName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(lineNumber, className, methodName, enclosingInstance);
			}
			private void  InitBlock(int lineNumber, IClassName className, IMethodName methodName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.lineNumber = lineNumber;
				this.className = className;
				this.methodName = methodName;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Removes a temporary instrumentation point identified by its line number together
			/// with its class and method.
			/// </summary>
			public virtual DynamicInstrumentationResult execute()
			{
				return Enclosing_Instance.getDynamicInstrumentationService().removeTemporaryInstrumentation(lineNumber, className, methodName);
			}
		}
		/// <summary>
		/// Keeps the service's repository name the same as the bean's name.
		/// </summary>
		private class AnonymousClassAAgentBeanNameListener : AAgentBeanNameListener
		{
			private AgentDynamicInstrumentationBean enclosingInstance;
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			internal AnonymousClassAAgentBeanNameListener(AgentDynamicInstrumentationBean enclosingInstance, AAgentRemoteBean Param1, System.Type Param2) : base(Param1, Param2)
			{
				InitBlock(enclosingInstance);
			}
			/// <summary>
			/// The base class handling through executeOnNameChanged runs first, and then the new
			/// name is pushed to the dynamic instrumentation service.
			/// </summary>
			public override void INameChangeListener_nameChanged(string newName)
			{
				executeOnNameChanged(newName);
				Enclosing_Instance.getDynamicInstrumentationService().setRepositoryName(newName);
			}
		}
		private partial class AnonymousClassExecuteTemporary3 : AgentDynamicInstrumentationBean.ExecuteTemporary
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;
			/// <summary>
			/// Holds the result of this command's add in the same way as the one in
			/// AnonymousClassExecuteTemporary2. It stays null until that add has run.
			/// </summary>
			internal InstrumentationInfoResult resultOfInstrumentation;
			public AnonymousClassExecuteTemporary3(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
			}
			private void  InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.labelName = labelName;
				this.enclosingInstance = enclosingInstance;
			}
			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}
	}
}

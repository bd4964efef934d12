/*
 * Nested helper types of the bean, each holding the arguments of one instrumentation request plus
 * a reference to the owning bean, and doing the request only when its execute method is called.
 * The classes that return a DynamicInstrumentationResult from execute hand back the service's
 * answer directly. The ExecuteWithCallback subclasses push their result to an
 * IDynamicInstrumentationListener through deliverResult instead.
 * ExportInstrumentationBaseDINotification keeps state across calls: it merges streamed
 * DynamicDirectivesResult pieces until one is flagged as the last, then passes the merged result
 * to doWithResult. Its concrete subclass writes the merged lines to file under the label.
 */
using System;
using com.melsabex.introscope.agent.beans;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	public partial class AgentDynamicInstrumentationBean :
		AAgentRemoteBean,
		IAgentDynamicInstrumentationServiceWithCallbacks,
		IMessageService
	{
		private partial class AnonymousClassExecuteTemporary3 : ExecuteTemporary
		{
			/// <summary>
			/// Adds the instrumentation with the temporary flag through the bean's nine-argument
			/// addInstrumentation. The two calling-side pattern arguments are passed as null, so no
			/// caller restriction is requested.
			/// </summary>
			internal override DynamicInstrumentationResult execute()
			{
				// The result is kept in a field, not only returned, because rollback reads it
				// later. Execute must therefore run before rollback.
				resultOfInstrumentation = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, labelName, IDynamicInstrumentationImplementationConstants_Fields.kTemporaryInstrumentationFlag);
				return resultOfInstrumentation;
			}
			
			/// <summary>
			/// Undoes the temporary instrumentation only when execute reported success. An error
			/// result means nothing is removed.
			/// </summary>
			internal override void  rollback()
			{
				if (!resultOfInstrumentation.isError())
				{
					// Only the first InstrumentationInfo, at index 0, is taken from the result.
					// That entry is what removeInstrumentationByLineNumber is given to remove.
					InstrumentationInfo instInfo = (InstrumentationInfo) resultOfInstrumentation.getInstrumentationInfos().getValue(0);
					removeInstrumentationByLineNumber(instInfo);
				}
			}
		}
		/// <summary>
		/// Runs once per resolved class/method pair and adds instrumentation for it. The directive
		/// type depends on whether a caller is named and whether the target is abstract or declared
		/// on an interface. The label, resource, tracer, group and status are captured at
		/// construction and are the same for every pair.
		/// </summary>
		private class AnonymousClassExecuteInstrumentationWithClassNames5 : ExecuteInstrumentationWithClassNames, CommonExecute
		{
			private string labelName;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private int status;
			/// <summary>
			/// Owning bean; every call this object makes goes through it via Enclosing_Instance.
			/// </summary>
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			/// <summary>
			/// The constructor only forwards its arguments to InitBlock, which copies them into the
			/// fields.
			/// </summary>
			public AnonymousClassExecuteInstrumentationWithClassNames5(string labelName, string resourceName, string tracerType, string groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(labelName, resourceName, tracerType, groupName, status, enclosingInstance);
			}
			private void InitBlock(string labelName, string resourceName, string tracerType, string groupName, int status, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.labelName = labelName;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.status = status;
				this.enclosingInstance = enclosingInstance;
			}
			/// <summary>
			/// Here names is the target pair and callingNames is the caller pair. callingNames
			/// itself must be non-null, because its methods are called unconditionally, but its
			/// class name may be null.
			/// </summary>
			public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
			{
				// A null calling class name means the instrumentation is not limited to a caller.
				// This flag is one of the two inputs to getDirectiveType.
				bool hasCallingClass = !(callingNames.getClassName() == null);
				// An interface target or an abstract method both count as wildcarded. For example,
				// an abstract method on a concrete class gives true, and a concrete method on a
				// class gives false.
				bool wildcardedResult = names.isInterface() || names.isAbstractMethod();
				int directiveType = Enclosing_Instance.getDirectiveType(hasCallingClass, wildcardedResult);
				
				// The caller class and method names are passed on even when they are null. The
				// service receives the same values that set hasCallingClass.
				return Enclosing_Instance.getDynamicInstrumentationService().addInstrumentation(names.getClassName(), names.getMethodName(), labelName, resourceName, tracerType, groupName, status, directiveType, callingNames.getClassName(), callingNames.getMethodName());
			}
		}
		/// <summary>
		/// Like the class above, this runs per resolved class/method pair, but it attaches a label
		/// to the pair through assignLabel instead of adding instrumentation. It takes no status,
		/// and callingNames is accepted but not read.
		/// </summary>
		private class AnonymousClassExecuteInstrumentationWithClassNames6 : ExecuteInstrumentationWithClassNames, CommonExecute
		{
			private string labelName;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			public AnonymousClassExecuteInstrumentationWithClassNames6(string labelName, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(labelName, resourceName, tracerType, groupName, enclosingInstance);
			}
			private void InitBlock(string labelName, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.labelName = labelName;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
			public virtual DynamicInstrumentationResult execute(ClassMethodName names, ClassMethodName callingNames)
			{
				// Only the target class and method names are used. The directive-type computation
				// of the previous class is not done here.
				return Enclosing_Instance.getDynamicInstrumentationService().assignLabel(names.getClassName(), names.getMethodName(), labelName, resourceName, tracerType, groupName);
			}
		}
		/// <summary>
		/// Wraps another IBaseDINotification given to the SimpleBaseDINotification base
		/// constructor. It adds only the owning-bean reference; notification behaviour comes from
		/// the base.
		/// </summary>
		private class AnonymousClassSimpleBaseDINotification : SimpleBaseDINotification
		{
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassSimpleBaseDINotification(AgentDynamicInstrumentationBean enclosingInstance, IBaseDINotification Param1):base(Param1)
			{
				InitBlock(enclosingInstance);
			}
		}
		/// <summary>
		/// Accumulates the chunks of a directives export that arrive as separate callbacks, and
		/// acts once when the final chunk is seen. Subclasses decide what to do with the merged
		/// result by implementing doWithResult.
		/// </summary>
		public abstract class ExportInstrumentationBaseDINotification:IBaseDINotification,ICallback,IMessagePipeData
		{
			/// <summary>
			/// Stays null until the first DynamicDirectivesResult arrives, then collects the PBD
			/// lines of every later one. Nothing here clears it, so each instance serves a single
			/// run of results.
			/// </summary>
			private DynamicDirectivesResult firstResult;
			/// <summary>
			/// The label given at construction, exposed to subclasses through getLabel.
			/// </summary>
			private string fLabel;
			
			public ExportInstrumentationBaseDINotification(string label)
			{
				fLabel = label;
			}
			
			public abstract void  doWithResult(DynamicDirectivesResult result);
			/// <summary>
			/// Example: chunk A with lines [a] arrives, not last, and becomes firstResult. Chunk B
			/// with lines [b] arrives flagged last: its lines are appended and doWithResult
			/// receives lines [a, b]. A null result is ignored. A result that is not a
			/// DynamicDirectivesResult is not merged, but it still triggers doWithResult if it is
			/// flagged last.
			/// </summary>
			public virtual void  executeOnResult(DynamicInstrumentationResult result)
			{
				if (result != null)
				{
					if (result is DynamicDirectivesResult)
					{
						if (firstResult == null)
						{
							// A new DynamicDirectivesResult built from the first received one is
							// stored, not the received object itself. Later lines are added to
							// this stored instance.
							firstResult = new DynamicDirectivesResult((DynamicDirectivesResult) result);
						}
						else if (firstResult != null)
						{
							firstResult.addPbdLines(((DynamicDirectivesResult) result).getPbdLines());
						}
					}
				}
				
				// The last flag is tested after merging, so the final chunk's own lines are
				// included. If the last chunk arrives before any DynamicDirectivesResult was seen,
				// firstResult is null and doWithResult is never called.
				if (result != null && result.isLastResult().booleanValue())
				{
					if (firstResult != null)
					{
						doWithResult(firstResult);
					}
				}
			}
			
			/// <summary>
			/// Lets subclasses read the label when they handle the merged result.
			/// </summary>
			protected internal virtual string getLabel()
			{
				return fLabel;
			}
			
			/// <summary>
			/// Reports IBaseDINotification as the type this callback is registered under.
			/// </summary>
			public virtual System.Type getCharacterizingClass()
			{
				return typeof (IBaseDINotification);
			}
			/// <summary>
			/// Nothing needs releasing when the callback closes, so closing does nothing.
			/// </summary>
			public virtual void  closing()
			{
			}
		}
		/// <summary>
		/// Export callback that writes the merged PBD lines of a label to file through the owning
		/// bean.
		/// </summary>
		private class AnonymousClassExportInstrumentationBaseDINotification : ExportInstrumentationBaseDINotification
		{
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassExportInstrumentationBaseDINotification(AgentDynamicInstrumentationBean enclosingInstance, string Param1):base(Param1)
			{
				InitBlock(enclosingInstance);
			}

			/// <summary>
			/// An IOException from synchronizeToFile is logged and swallowed, so whoever delivered
			/// the last result does not see the failure. Exceptions of other types are not caught
			/// here.
			/// </summary>
			public override void doWithResult(DynamicDirectivesResult result)
			{
				try
				{
					Enclosing_Instance.synchronizeToFile(getLabel(), result.getPbdLines());
				}
				catch (System.IO.IOException)
				{
					Enclosing_Instance.getLog().error(kModule, "Unexpected input/output error when updating pbd files for dynamic instrumentation");
					Enclosing_Instance.getLog().debug(kModule, "Unexpected input/output error when updating pbd files for dynamic instrumentation");
				}
			}
		}
		/// <summary>
		/// Asks the service to stream the PBD content of one label to the captured listener. It
		/// fits both the callback and the plain execute interfaces.
		/// </summary>
		private class AnonymousClassExecuteInstrumentationWithCallback1 : ExecuteInstrumentationWithCallback, ExecuteInstrumentation, CommonExecute
		{
			private IDynamicInstrumentationListener listener;
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		
			public AnonymousClassExecuteInstrumentationWithCallback1(IDynamicInstrumentationListener listener, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(listener, labelName, enclosingInstance);
			}
			private void InitBlock(IDynamicInstrumentationListener listener, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.listener = listener;
				this.labelName = labelName;
				this.enclosingInstance = enclosingInstance;
			}
			/// <summary>
			/// The service is given the listener, so results go to the listener rather than back to
			/// this call.
			/// </summary>
			public virtual void  executeWithCallbacks()
			{
				Enclosing_Instance.getDynamicInstrumentationService().getDynamicInstrumentationPBD(listener, labelName, false);
			}
			/// <summary>
			/// Adapts the callback form to ExecuteInstrumentation. Callers of execute always get
			/// null, and the real output reaches only the listener.
			/// </summary>
			public virtual DynamicInstrumentationResult execute()
			{
				executeWithCallbacks();
				return null;
			}
		}
		/// <summary>
		/// Queries instrumentation info with a null label, unlike the next class, which passes a
		/// captured label name.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation8 : ExecuteInstrumentation, CommonExecute
		{
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public AnonymousClassExecuteInstrumentation8(AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public virtual DynamicInstrumentationResult execute()
			{
				// The second argument is false here, the same value used by the label-specific
				// query below.
				return Enclosing_Instance.getDynamicInstrumentationService().getInstrumentationInfoByLabel(null, false);
			}
		}
		/// <summary>
		/// Queries instrumentation info for the one label captured at construction.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation9 : ExecuteInstrumentation, CommonExecute
		{
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public AnonymousClassExecuteInstrumentation9(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(labelName, enclosingInstance);
			}
			private void InitBlock(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.labelName = labelName;
				this.enclosingInstance = enclosingInstance;
			}
			public virtual DynamicInstrumentationResult execute()
			{
				return Enclosing_Instance.getDynamicInstrumentationService().getInstrumentationInfoByLabel(labelName, false);
			}
		}
		/// <summary>
		/// Asks the service to make the instrumentation under the captured label permanent, and
		/// returns the service's result unchanged.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation10 : ExecuteInstrumentation, CommonExecute
		{
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public AnonymousClassExecuteInstrumentation10(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(labelName, enclosingInstance);
			}
			private void InitBlock(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.labelName = labelName;
				this.enclosingInstance = enclosingInstance;
			}
			public virtual DynamicInstrumentationResult execute()
			{
				return Enclosing_Instance.getDynamicInstrumentationService().makePermanent(labelName);
			}
		}
		/// <summary>
		/// Removes, one entry at a time, every instrumentation registered under a label. It returns
		/// the infos of the removals that succeeded.
		/// </summary>
		private class AnonymousClassExecuteInstrumentation11 : ExecuteInstrumentation, CommonExecute
		{
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public AnonymousClassExecuteInstrumentation11(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				InitBlock(labelName, enclosingInstance);
			}
			private void InitBlock(string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.labelName = labelName;
				this.enclosingInstance = enclosingInstance;
			}
			public virtual DynamicInstrumentationResult execute()
			{
				// Starts as an empty result and gathers the infos returned by successful removals.
				InstrumentationInfoResult res = new InstrumentationInfoResult(0);
				// Looks up the label first; its entries drive the removal loop.
				InstrumentationInfoResult labelResult = Enclosing_Instance.getLabelInstrumentationInfo(labelName);
				
				// If the lookup failed there is nothing to iterate, so the else branch copies the
				// whole error result into res for the caller.
				if (!(labelResult.isError()))
				{
					IteratorGlue it = labelResult.getInstrumentationInfos().iterator();
					
					while (it.hasNext())
					{
						InstrumentationInfo instInfo = (InstrumentationInfo) it.next();
						
						Enclosing_Instance.getLog().debug(kModule, "Instrumentation " + instInfo.getResourceName() + " for class " + instInfo.getClassName() + " and method " + instInfo.getMethodName() + " is being removed");
						
						// The removal is keyed by method, class, resource, tracer type and group,
						// all taken from the info, not by the label.
						InstrumentationInfoResult temp = Enclosing_Instance.removeInstrumentation(instInfo.getMethodName(), instInfo.getClassName(), instInfo.getResourceName(), instInfo.getTracerType(), instInfo.getGroupName());
						
						// A failed removal is only logged and the loop continues. For example, if
						// a label has three entries and the second fails, res holds the infos of
						// the first and third.
						if (!(temp.isError()))
						{
							res.addIntrumentationInfo(temp.getInstrumentationInfos());
						}
						else
						{
							Enclosing_Instance.getLog().warn(kModule, "Instrumentation " + instInfo.getResourceName() + " for class " + instInfo.getClassName() + " and method " + instInfo.getMethodName() + " has not been removed: errot code is " + temp.getStatus());
						}
					}
				}
				else
				{
					res.importAll(labelResult);
				}
				
				return res;
			}
		}
		/// <summary>
		/// Each ExecuteWithCallback subclass below captures one request's arguments. Its
		/// execute(listener) calls one bean method and delivers that method's result to the
		/// listener. The bean and string passed to the base constructor are forwarded unchanged.
		/// </summary>
		private class AnonymousClassExecuteWithCallback2 : ExecuteWithCallback
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassExecuteWithCallback2(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
			}
			
			/// <summary>
			/// Five-argument permanent add. Whatever result comes back, error or not, is delivered
			/// as is.
			/// </summary>
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				DynamicInstrumentationResult result = Enclosing_Instance.addPermanentInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName);
				
				listener.deliverResult(result);
			}
		}
		/// <summary>
		/// Same as the class above, but it also carries a calling method and class pattern and a
		/// label.
		/// </summary>
		private class AnonymousClassExecuteWithCallback3 : ExecuteWithCallback
		{
			private string callingMethodPattern;
			private string callingClassPattern;
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.callingMethodPattern = callingMethodPattern;
				this.callingClassPattern = callingClassPattern;
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.labelName = labelName;
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassExecuteWithCallback3(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
			}
			
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				// The calling patterns come first in the argument list, matching the
				// eight-argument addPermanentInstrumentation overload.
				DynamicInstrumentationResult result = Enclosing_Instance.addPermanentInstrumentation(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, labelName);
				
				listener.deliverResult(result);
			}
		}
		/// <summary>
		/// Adds instrumentation with the permanent flag and no calling patterns. On failure it
		/// removes what may have been added; on success it delivers a synchronized result.
		/// </summary>
		private class AnonymousClassExecuteWithCallback4 : ExecuteWithCallback
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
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
			internal AnonymousClassExecuteWithCallback4(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
			}
			
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				// The calling method and class patterns are passed as null, as in the temporary
				// add above.
				InstrumentationInfoResult res = Enclosing_Instance.addInstrumentation(methodPattern, classPattern, null, null, resourceName, tracerType, groupName, labelName, IDynamicInstrumentationImplementationConstants_Fields.kPermanentInstrumentationFlag);
				
				if (res.isError())
				{
					// The removal result is not checked. The listener receives the original error
					// from the add, not the outcome of this cleanup.
					Enclosing_Instance.removeInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName);
					listener.deliverResult(res);
				}
				else
				{
					// On success the listener gets the value returned by
					// synchronizePermanentResult in place of the raw add result.
					res = Enclosing_Instance.synchronizePermanentResult(res);
					listener.deliverResult(res);
				}
			}
		}
		/// <summary>
		/// Forwards to the three-argument addInstrumentation: method pattern, class pattern and
		/// resource name only.
		/// </summary>
		private class AnonymousClassExecuteWithCallback5 : ExecuteWithCallback
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassExecuteWithCallback5(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(methodPattern, classPattern, resourceName, enclosingInstance);
			}
			
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				listener.deliverResult(Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName));
			}
		}
		/// <summary>
		/// Forwards to the five-argument addInstrumentation, which adds tracer type and group to
		/// the three-argument form.
		/// </summary>
		private class AnonymousClassExecuteWithCallback6 : ExecuteWithCallback
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassExecuteWithCallback6(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
			}
			
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				listener.deliverResult(Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName));
			}
		}
		/// <summary>
		/// Forwards to the six-argument addInstrumentation, which also carries a label name.
		/// </summary>
		private class AnonymousClassExecuteWithCallback7 : ExecuteWithCallback
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private string labelName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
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
			internal AnonymousClassExecuteWithCallback7(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, string labelName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(methodPattern, classPattern, resourceName, tracerType, groupName, labelName, enclosingInstance);
			}
			
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				listener.deliverResult(Enclosing_Instance.addInstrumentation(methodPattern, classPattern, resourceName, tracerType, groupName, labelName));
			}
		}
		/// <summary>
		/// Forwards to the seven-argument addInstrumentation, whose first two arguments are the
		/// calling method and class patterns.
		/// </summary>
		private class AnonymousClassExecuteWithCallback8 : ExecuteWithCallback
		{
			private string callingMethodPattern;
			private string callingClassPattern;
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.callingMethodPattern = callingMethodPattern;
				this.callingClassPattern = callingClassPattern;
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassExecuteWithCallback8(string callingMethodPattern, string callingClassPattern, string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName, enclosingInstance);
			}
			
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				// Argument order is calling patterns, then target patterns, then resource, tracer
				// and group.
				listener.deliverResult(Enclosing_Instance.addInstrumentation(callingMethodPattern, callingClassPattern, methodPattern, classPattern, resourceName, tracerType, groupName));
			}
		}
		/// <summary>
		/// Temporary counterpart of the three-argument form, delivered through
		/// addTemporaryInstrumentation.
		/// </summary>
		private class AnonymousClassExecuteWithCallback9 : ExecuteWithCallback
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void  InitBlock(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.enclosingInstance = enclosingInstance;
			}
			internal AnonymousClassExecuteWithCallback9(string methodPattern, string classPattern, string resourceName, AgentDynamicInstrumentationBean enclosingInstance, AgentDynamicInstrumentationBean Param1, string Param2):base(Param1, Param2)
			{
				InitBlock(methodPattern, classPattern, resourceName, enclosingInstance);
			}
			
			protected internal override void   execute(IDynamicInstrumentationListener listener)
			{
				listener.deliverResult(Enclosing_Instance.addTemporaryInstrumentation(methodPattern, classPattern, resourceName));
			}
		}
		private partial class AnonymousClassExecuteWithCallback10 : ExecuteWithCallback
		{
			private string methodPattern;
			private string classPattern;
			private string resourceName;
			private string tracerType;
			private string groupName;
			private AgentDynamicInstrumentationBean enclosingInstance;

			public AgentDynamicInstrumentationBean Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Copies the captured request arguments and the owning bean into fields. The bean is
			/// exposed through Enclosing_Instance.
			/// </summary>
			private void  InitBlock(string methodPattern, string classPattern, string resourceName, string tracerType, string groupName, AgentDynamicInstrumentationBean enclosingInstance)
			{
				this.methodPattern = methodPattern;
				this.classPattern = classPattern;
				this.resourceName = resourceName;
				this.tracerType = tracerType;
				this.groupName = groupName;
				this.enclosingInstance = enclosingInstance;
			}
		}
	}
}

using System;
using System.Diagnostics;
using AgentShim = com.melsabex.introscope.agent.AgentShim;
using PreAgentShim = com.melsabex.introscope.autoprobe.dotnet.PreAgentShim;
using ReflectedModeledMethod = com.melsabex.introscope.autoprobe.dotnet.metadata.ReflectedModeledMethod;
using IAgent = com.melsabex.introscope.agent.IAgent;
using IAgentService = com.melsabex.introscope.agent.service.IAgentService;
using AttributeListing = com.melsabex.util.properties.AttributeListing;
using ASingleInstanceTracerFactory = com.melsabex.introscope.agent.trace.ASingleInstanceTracerFactory;
using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
using ReentrancyLevel = com.melsabex.introscope.agent.trace.ReentrancyLevel;
using ITracer = com.melsabex.introscope.agent.trace.ITracer;
using KEventTypes_Fields = com.melsabex.introscope.agent.event_Renamed.KEventTypes_Fields;
using IModeledMethod = com.melsabex.util.classfile.IModeledMethod;
using WeakReferenceGlue = com.melsabex.dotnetglue.java.lang.reference.WeakReferenceGlue;
namespace com.melsabex.introscope.agent.leakhunter
{
	
	/// <summary>
	/// One factory instance serves every traced constructor and reports each successfully created
	/// object to the agent, tagged with the method that made it.
	/// </summary>
	public class CollectionTracer : ASingleInstanceTracerFactory
	{
		private static readonly System.String kCallerIDProperty = "com.melsabex.introscope.agent.leakhunter.CollectionTracer.callerid";
		private static readonly System.String kEventNoticer = "com.melsabex.introscope.agent.leakhunter.ObjectCreationEventNoticer";
		private static readonly System.Reflection.Assembly kCorLibAssembly = typeof(System.Object).Assembly;
		private static readonly System.String kEventData1 = "";
		private static readonly System.String kEventData2 = "";
		
		
		public CollectionTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		
		/// <summary>
		/// Nothing is gathered on entry, because the created object only exists once the
		/// constructor has returned.
		/// </summary>
		override public void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			return ;
		}
		
		
		override public void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// Every exception is swallowed so that a failure in the tracer never reaches the
			// application whose constructor is being traced.
			try
			{
				// An object is reported only when construction finished without throwing.
				if (!data.hasInvocationThrownException())
				{
					System.Object val_Renamed = data.getInvocationObject();
					System.Type cls = val_Renamed.GetType();
					// Get the stack trace and find the caller. This is more expensive,
					// but more correct.
					int i = - 1;
					// A fresh stack trace is taken on every creation, so each tracked construction
					// costs a full stack walk.
					System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace();
					System.Diagnostics.StackFrame target = null;
					for (int j = 0; j < stackTrace.FrameCount; j++)
					{
						System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(j);
						System.Reflection.MethodBase mb = stackFrame.GetMethod();
						//Get the stack frame of where the tracer was invoked.
						if (System.Object.ReferenceEquals(mb.DeclaringType, cls))
						{
							target = stackTrace.GetFrame(j + 1);
							break;
						}
						// Only the deepest agent shim frame index is kept, for use when the
						// created type never appears on the stack.
						if (System.Object.ReferenceEquals(mb.DeclaringType, PreAgentShim.melsabexType) || System.Object.ReferenceEquals(mb.DeclaringType, PreAgentShim.melsabexType1) || System.Object.ReferenceEquals(mb.DeclaringType, PreAgentShim.melsabexType2) || System.Object.ReferenceEquals(mb.DeclaringType, PreAgentShim.melsabexType3) || System.Object.ReferenceEquals(mb.DeclaringType, PreAgentShim.melsabexType4) || System.Object.ReferenceEquals(mb.DeclaringType, PreAgentShim.melsabexType5))
						{
							i = j;
						}
					}
					// With no frame of the created type and no shim frame found, nothing is
					// reported.
					if (target == null)
					{
						// The case below is a special case with .NET constructors and generics.
						// This case can occur if we are tracing a generic class, and that class
						// is instantiated from a static method that declares a generic object of type T
						// before the object is created. If we find the index of our first melsabex type,
						// we check to see if the very next method is a constructor for a generic type.
						// If this is the case, and our tracing method is not a generic type, we go ahead
						// and use the second occurance of the generic constructor as our calling method.
						if (i > 0)
						{
							// The index must be above zero, so a shim frame at the very top of the
							// stack counts the same as none found.
							target = stackTrace.GetFrame(i + 1);
							System.Reflection.MethodBase targetMethodBase = target.GetMethod();
							// When the frame after the shim belongs to a generic type, the frame
							// after that one is used instead.
							if (targetMethodBase.DeclaringType.IsGenericType || targetMethodBase.DeclaringType.IsGenericTypeDefinition)
							{
								target = stackTrace.GetFrame(i + 2);
							}
						}
						else
							return ;
					}
					// The chosen frame is turned into a class, method and descriptor, which become
					// the probe identity reported with the object.
					IModeledMethod ci = ReflectedModeledMethod.getModeledMethod(target.GetMethod());
					ProbeIdentification pid = new ProbeIdentification(ci);
					getAgent().IAgent_noticeEvent(pid.getProbeClassName(), pid.getProbeMethodName(), pid.getProbeMethodDescriptor(), kEventNoticer, KEventTypes_Fields.kObjectCreatedEventType, val_Renamed, kEventData1, kEventData2);
				}
			}
			catch (System.Exception s)
			{
			}
		}
		
		override public ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			// Reentrancy is managed per instance, so a constructor that builds another tracked
			// object inside itself is not reported twice.
			return ReentrancyLevel.kInstance;
		}
		
		override public bool ITracerFactory_isShutoff()
		{
			// Never shut off, so tracing stays active for the life of the agent.
			return false;
		}
	}
}

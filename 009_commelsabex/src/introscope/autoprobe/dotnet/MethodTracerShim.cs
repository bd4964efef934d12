using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;


namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// An  TracerFactory is used to load Tracer objects for Agent instrumentation methods.
	/// When an instrumentation method needs to fire a Tracer, it will call one of the
	/// createTracerShim methods in this class.  When a tracer is fired, it will call
	/// several of the set* methods in this class to set the proper event
	/// metric's parameter, stack trace token, duration, and error.
	/// This tracer loads a default wall clock delegate which gets system arrival and departures times
	/// This is used by all npoints which are not agent added

   /// <summary> This method tracer shim inherites from the empty tracer shim and make calls on the internal method
   /// tracer These are all called in the instrumented code within try/catch and a "try/finally" method calls so
   /// they must not throw exceptions
   /// 
   /// This is the simplest .NET Tracer - it contains no parameters.
   /// </summary>
	internal class MethodTracerShim: EmptyTracerShim
	{
		/// <summary>
		/// Held for copies; createTracerShim passes it to each new shim, which loads its own tracer
		/// per invocation.
		/// </summary>
		private readonly IAgent fAgent;

		private readonly int fProbeHashcode;

		private readonly ProbeIdentification fProbeIdentification;

		private readonly String fProbeEncoding;

		// Tracer holds event data for the tracer event system: probe details and timing info.
		protected IMethodTracer fMethodTracer = null;

		private System.Reflection.MethodBase fCalledMethod = null;

		// added for Dynamic instrumentation
		//Thir boolean flag defines if a call is dynamic instrumentation or not.
		private bool fIsDynamic = false;
		/// <summary>
		/// Set only by createTracerShim(long, long) on the copy; otherwise stays 0 and goes into
		/// the dynamic clock delegate.
		/// </summary>
		private long startTime;
		private long finishTime;
		IWallClockDelegate fClockDelegate;

		// Constructor for MethodTracerShim and packing common stuff calleed by all the Tracer Shims
		public MethodTracerShim(IAgent agent, int probeHashcode, ProbeIdentification probeIdentification, String probeEncoding, bool bDynamic)
		{

			fAgent = agent;
			fProbeHashcode = probeHashcode;
			fProbeIdentification = probeIdentification;
			fProbeEncoding = probeEncoding;

			// additions for dynamic instrumentation
			fIsDynamic = bDynamic;
		}
		// Constructor for MethodTracerShim and packing common stuff calleed by all the Tracer Shims
		public MethodTracerShim(IAgent agent, int probeHashcode, ProbeIdentification probeIdentification, String probeEncoding, System.Reflection.MethodBase m = null)
		{
			fAgent = agent;
			fProbeHashcode = probeHashcode;
			fProbeIdentification = probeIdentification;
			fProbeEncoding = probeEncoding;
			fCalledMethod = m; // This is an extension to the BlamePoint API
		}
		/// <summary>
		/// Copies configuration only; fMethodTracer, fClockDelegate and the start and finish times
		/// start fresh.
		/// </summary>
		public MethodTracerShim(MethodTracerShim shim) 
		{
			fAgent = shim.fAgent;
			fProbeHashcode = shim.fProbeHashcode;
			fProbeIdentification = shim.fProbeIdentification;
			fProbeEncoding = shim.fProbeEncoding;
			fIsDynamic = shim.fIsDynamic;
			fCalledMethod = shim.fCalledMethod;
		}

		// We overwrite the loadTrace() methods from the parent class.  This is where
		// we actually call load the tracer from the agent.  Note that we are returning 
		// the real MethodTracer (private class) created by the agent
		public override void loadTrace()
		{
			// fMethodTracer is null until one of the loadTrace overloads runs, so every finish,
			// catch or getWallclockStartTime call must follow it.
			if (!fIsDynamic)
			{
				fMethodTracer = fAgent.IAgent_loadTracer(fProbeHashcode, fProbeIdentification.getProbeClassName(), fProbeIdentification.getProbeMethodName(), fProbeIdentification.getProbeMethodDescriptor(), null, fProbeEncoding);
				fMethodTracer.IMethodTracer_setCalledMethod(fCalledMethod);
			}
			else
			{
				// Uses the times set by createTracerShim(long, long); on a shim made any other way
				// both are 0.
				fClockDelegate = new DotNetDIWallClockDelegate(startTime, finishTime);
				fMethodTracer =	fAgent.IAgent_loadTracer(fProbeHashcode, 
							fProbeIdentification.getProbeClassName(), 
							fProbeIdentification.getProbeMethodName(), 
							fProbeIdentification.getProbeMethodDescriptor(),
							null, 
							fProbeEncoding,
							fClockDelegate);
							
				fMethodTracer.IMethodTracer_setCalledMethod(fCalledMethod);

				// The cast requires the agent's tracer to be an InvocationData; any other type
				// throws InvalidCastException here.
				DynamicBlamepointTracerParameterCallback callback =  new DynamicBlamepointTracerParameterCallback();
				((InvocationData)fMethodTracer).setParameterCallback(callback);
			}
			
		}

		// We overwrite the loadTrace() methods from the parent class.  This is where
		// we actually call load the tracer from the agent.  Note that we are returning 
		// the real MethodTracer (private class) created by the agent
		public override void loadTrace(Object calledObject)
		{
			fMethodTracer = fAgent.IAgent_loadTracer(fProbeHashcode, fProbeIdentification.getProbeClassName(), fProbeIdentification.getProbeMethodName(), fProbeIdentification.getProbeMethodDescriptor(), calledObject, fProbeEncoding);
			fMethodTracer.IMethodTracer_setCalledMethod(fCalledMethod);
		}

		// We overwrite the finishValueTypeTrace() methods from the parent class.  
		public override void finishValueTypeTrace(Object endValue)
		{
		   fMethodTracer.IMethodTracer_setInvocationObject(endValue);
		}

		/// Then, MethodTracers have a selection of methods that can be used to set
		/// the experience data values before a method finishes.  For example, MethodTracers
		/// get a finish method (the methods in this class are virtual).
		public override void  finishTrace()
		{
			fMethodTracer.IMethodTracer_finishTrace();
		}

		// finishing a constructor
		public override void  finishTrace(Object returnValue)
		{
			fMethodTracer.IMethodTracer_setReturnValue(returnValue);
			fMethodTracer.IMethodTracer_finishTrace();
		}

		/// <summary>
		/// fClockDelegate is assigned only in the dynamic branch of loadTrace(), so this overload
		/// needs a dynamic shim already loaded.
		/// </summary>
		public void finishTrace(long finishTime)
		{
			fClockDelegate.setFinishTime(finishTime);
			fMethodTracer.IMethodTracer_finishTrace();
		}

		// We overwrite the catchTrace() methods from the parent class.  This is where
		// we actually call setThrownException on the real MethodTracer to set the
		// exception.
		public override void  catchTrace(System.Exception exception)
		{
			// The exception is set before finishing so it is part of the finished trace.
			fMethodTracer.IMethodTracer_setThrownException(exception);
			//We would not want the agent change the exception type from NullReferenceException 
			//to a type of agent defined exception.
			fMethodTracer.IMethodTracer_finishTrace();
		}
		public override int  getTraceLevel()
		{
			return TraceLevel.Method;
		}

		public override ITracerShim createTracerShim()
		{
			return new MethodTracerShim(this);
		}

		/// <summary>
		/// createTracerShim() is virtual, so a subclass returns its own type and the cast to
		/// MethodTracerShim still holds.
		/// </summary>
		public override ITracerShim createTracerShim(long startTime, long finishTime)
		{
			MethodTracerShim newShim = (MethodTracerShim)createTracerShim();
			newShim.startTime = startTime;
			newShim.finishTime = finishTime;
			return newShim;
		}

		/// <summary>
		/// Requires a loaded tracer that is an InvocationData; otherwise the cast throws.
		/// </summary>
		public override long getWallclockStartTime()
		{
			return ((InvocationData)fMethodTracer).getWallClockStartTime();
		}
	}
}

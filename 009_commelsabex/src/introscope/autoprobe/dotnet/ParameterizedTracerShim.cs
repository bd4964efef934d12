using System;
using System.Reflection;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// An  TracerFactoryShim is used to load TracerShim objects for Agent instrumentation methods.
	/// When an instrumentation method needs to fire a Tracer, it will call one of the
	/// createTracerShim methods in this class.  When a tracer is fired, it will call
	/// several of the set* methods in this class to set the proper event
	/// metric's parameter, stack trace token, duration, and error

	/// It provides the methods loadTrace on inital entry and finishTrace and catch trace on exits.
	/// The class provide the pushParam and pushReturnValue which are used by those inheriting this class to insturment invocation
	/// objects and parameters in method calls.  Given a method signature and an index into the signature one of those can invoke the semantics
	/// of the signature and make proper invocation on a partuicular parameter

	/// <summary> This method tracer shim inherites from the empty tracer shim and make calls on the internal method
	/// tracer These are all called in the instrumented code within try/catch and a "try finally" method calls so they
	/// must not throw exceptions
	/// 
	/// This is the complicated .NET tracer that handles marshalling of parameters.
	/// 
	/// </summary>

	//very complicated and important class.
	internal class ParameterizedTracerShim: EmptyTracerShim
	{
		private readonly IAgent fAgent;
		
		private readonly int fProbeHashcode;
		
		private readonly ProbeIdentification fProbeIdentification;

		private readonly String fProbeEncoding;

		/// <summary>
		/// Each parameter index passed to pushParam must be valid in this signature, and the return
		/// slot decides how pushReturnValue converts.
		/// </summary>
		private readonly IMethodSignature fSignature;

		// Tracer holds event data for the tracer event system: probe details and timing info.
		protected IParameterizedMethodTracer fMethodTracer = null;

		private System.Reflection.MethodBase fCalledMethod = null;
		
		// Constructors for ParameterizedTracerShim and packing common stuff calleed by all the Tracer Shims
		public ParameterizedTracerShim(IAgent agent, int probeHashcode, ProbeIdentification probeIdentification, String probeEncoding, IMethodSignature sig, MethodBase m = null)
		{
			fAgent = agent;
		
			fProbeHashcode = probeHashcode;
		
			fProbeIdentification = probeIdentification;

			fProbeEncoding = probeEncoding;

			fSignature = sig;

			fCalledMethod = m; // This is an extension to the BlamePoint API
		}

		// Constructors for ParameterizedTracerShim and packing common stuff calleed by all the Tracer Shims
		public ParameterizedTracerShim(ParameterizedTracerShim shim)
		{
			fAgent = shim.fAgent;
			fProbeHashcode = shim.fProbeHashcode;
			fProbeIdentification = shim.fProbeIdentification;
			fProbeEncoding = shim.fProbeEncoding;
			fSignature = shim.fSignature;
			fCalledMethod = shim.fCalledMethod;
		}
		// We overwrite the loadTrace() methods from the parent class.  This is where
		// we actually call load the tracer from the agent.  Note that we are returning 
		// the real MethodTracer (private class) created by the agent
		public override void loadTrace()
		{
			fMethodTracer = fAgent.IAgent_loadParameterizedTracer(fProbeHashcode, fProbeIdentification.getProbeClassName(), fProbeIdentification.getProbeMethodName(), fProbeIdentification.getProbeMethodDescriptor(), null, fProbeEncoding);
			fMethodTracer.IMethodTracer_setCalledMethod(fCalledMethod);
		}

		// We overwrite the loadTrace() methods from the parent class.  This is where
		// we actually call load the tracer from the agent.  Note that we are returning 
		// the real MethodTracer (private class) created by the agent
		public override void loadTrace(Object calledObject)
		{
			fMethodTracer = fAgent.IAgent_loadParameterizedTracer(fProbeHashcode, fProbeIdentification.getProbeClassName(), fProbeIdentification.getProbeMethodName(), fProbeIdentification.getProbeMethodDescriptor(), calledObject, fProbeEncoding);
			fMethodTracer.IMethodTracer_setCalledMethod(fCalledMethod);
		}

		// We overwrite the methods in the parent class to ensure that the parent class
		// methods aren't called.  We override startTrace() because this is usually 
		// called from ParameterizedTracerShims - no-op in the EmptyTracerShim parent.
		public override void  startTrace()
		{
			// Must follow loadTrace; before that fMethodTracer is null.
			fMethodTracer.IMethodTracer_startTrace();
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
			// The return value is recorded before finishing so it belongs to this trace.
			pushReturnValue(returnValue);
			fMethodTracer.IMethodTracer_finishTrace();
		}

		// We overwrite the catchTrace() methods from the parent class.  This is where
		// we actually call setThrownException on the real MethodTracer to set the
		// exception.
		public override void  catchTrace(System.Exception exception)
		{
			// The parameterized setter is used here, not IMethodTracer_setThrownException as in
			// MethodTracerShim.
			fMethodTracer.IParameterizedMethodTracer_setThrownException(exception);
			//We would not want the agent change the exception type from NullReferenceException 
			//to a type of agent defined exception.
			fMethodTracer.IMethodTracer_finishTrace();
		}

		//Overwrite param marshaller method to indicate the tracer shim to start the trace
		public override void pushTrace(int index, Object param)
		{
			pushParam(index, param);
		}
		
		public override int  getTraceLevel()
		{
			return TraceLevel.Params;
		}
		public override ITracerShim createTracerShim()
		{
			return new ParameterizedTracerShim(this);
		}

		/// <summary>
		/// The times are not used; the result equals createTracerShim(), which is virtual, so async
		/// subclasses still return their own type.
		/// </summary>
		public override ITracerShim createTracerShim(long startTime, long finishTime)
		{
			ITracerShim newShim = createTracerShim();
			return newShim;
		}


		public override long getWallclockStartTime()
		{
			return ((InvocationData)fMethodTracer).getWallClockStartTime();
		}

		/// <summary>
		/// Each cast is an unbox and needs the boxed type to match the slot exactly, e.g. a boxed
		/// Int32 for an isSInt16 slot throws InvalidCastException. A null in any primitive slot
		/// throws NullReferenceException. The cast picks the typed setParameter overload at compile
		/// time.
		/// </summary>
		private void pushParam(System.Int32 index, Object param)
		{
			// only a few SI Parameter types are handled.  Let's do some conversion magic here...
			ISlotSignature theSignature = fSignature.getParameterSignatureByIndex(index);

			//setting only with Ordinal numbers don't work,
			//always have to use the typed value
			if (theSignature.isSInt8()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.SByte)param);			
			} else if (theSignature.isUInt8()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.Byte)param);			
			} else if (theSignature.isSInt16()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.Int16)param);			
			} else if (theSignature.isUInt16()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.UInt16)param);			
			} else if (theSignature.isSInt32()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.Int32)param);
			} else if (theSignature.isUInt32()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.UInt32)param);
			} else if (theSignature.isSInt64()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.Int64)param);
			} else if (theSignature.isUInt64()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.UInt64)param);			
			} else if (theSignature.isFloat()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.Single)param);
			} else if (theSignature.isDouble()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (double)param);
			} else if (theSignature.isChar()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (System.Char)param);
			} else if (theSignature.isBoolean()) {
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, (Boolean)param);
			} else {
				// Any slot not matched above, including reference types, goes in as a plain object
				// with no conversion.
				fMethodTracer.IParameterizedMethodTracer_setParameter(index, param);
			}
		}
		
		/// <summary>
		/// Same unboxing rules as pushParam, applied to the return slot.
		/// </summary>
		protected void pushReturnValue(Object param)
		{
			ISlotSignature theSignature = fSignature.getReturnSlotSignature();

			//setting only with Ordinal numbers don't work,
			//always have to use the typed value
			if (!theSignature.isVoid()) {
				if (theSignature.isSInt8()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.SByte)param);			
				} else if (theSignature.isUInt8()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.Byte)param);			
				} else if (theSignature.isSInt16()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.Int16)param);			
				} else if (theSignature.isUInt16()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.UInt16)param);			
				} else if (theSignature.isSInt32()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.Int32)param);
				} else if (theSignature.isUInt32()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.UInt32)param);
				} else if (theSignature.isSInt64()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.Int64)param);
				} else if (theSignature.isUInt64()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.UInt64)param);
				} else if (theSignature.isFloat()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.Single)param);
				} else if (theSignature.isDouble()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((double)param);
				} else if (theSignature.isChar()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((System.Char)param);
				} else if (theSignature.isBoolean()) {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue((Boolean)param);
				} else {
					fMethodTracer.IParameterizedMethodTracer_setReturnValue(param);
				}
			}
		}
	}	
}

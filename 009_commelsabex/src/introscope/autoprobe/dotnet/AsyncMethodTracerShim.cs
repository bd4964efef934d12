using System;
using System.Threading.Tasks;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.autoprobe.dotnet
{

	/// This Async method tracer shim inherites the normal method tracer shim but ovverides the finishTrace method to 
	/// determine if this is a task and then ties itself to the continuation task using the ContinueWith method.
	/// Most of the other exceptional conditions are dealt with within the continuation task.  Really what we are saying is that
	/// A continuation need to be constructed which calls finishTrace or catchTrace on our tracer when the continuation task is
	/// called at the exe

	/// <summary> This method tracer shim inherites from the empty tracer shim and make calls on the internal method
	/// tracer These are all called in the instrumented code within try/catch and a "try/finally" method calls so
	/// they must not throw exceptions
	/// 
	/// This is the simplest .NET Tracer - it contains no parameters.
	/// </summary>
	internal class AsyncMethodTracerShim : MethodTracerShim
	{
		// Constructor for MethodTracerShim and packing common stuff calleed by all the Tracer Shims
		public AsyncMethodTracerShim(IAgent agent, int probeHashcode, ProbeIdentification probeIdentification, String probeEncoding)
				                        : base(agent, probeHashcode, probeIdentification, probeEncoding)
		{
		}

		/// <summary>
		/// Private, so copies come only from createTracerShim and keep this async type.
		/// </summary>
		private AsyncMethodTracerShim(AsyncMethodTracerShim factory)
				                        : base(factory)
		{
		}

		public override ITracerShim createTracerShim()
		{
			return new AsyncMethodTracerShim(this);
		}
		
		// finishing a constructor
		public override void finishTrace(Object returnValue)
		{
			// Task<T> also matches; any non-Task value, including null, finishes at once. Neither
			// branch passes the return value to the tracer.
			Task task = returnValue as Task;
			if (task != null)
			{
				// The default continuation runs whether the task completes, faults or is
				// cancelled, so the trace is always finished, later and on another thread. A
				// cancelled task has a null Exception and finishes with no error.
				task.ContinueWith(antecedent =>
						{
							// Exceptions are wrapped into an AggregateException object - but Introscope expects only one exception
							// so we pass the base exception
							var aggregateException = antecedent.Exception;
							if (aggregateException != null)
							{
								// With one fault this yields the original exception; with several
								// inner exceptions it returns the AggregateException itself.
								System.Exception exception = aggregateException.GetBaseException();
								fMethodTracer.IMethodTracer_setThrownException(exception);
							}
							this.fMethodTracer.IMethodTracer_finishTrace();
						});
			}
			else
			{
				fMethodTracer.IMethodTracer_finishTrace();
			}
		}
	}
}

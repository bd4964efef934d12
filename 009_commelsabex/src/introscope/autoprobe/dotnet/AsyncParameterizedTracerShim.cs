using System;
using System.Threading.Tasks;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary> This method tracer shim inherites from the empty tracer shim and make calls on the internal method
	/// tracer These are all called in the instrumented code within try/catch and a "try/finally" method calls so
	/// they must not throw exceptions
	/// 
	/// This is the complicated .NET tracer that handles marshalling of parameters.
	/// 
	/// </summary>
	internal class AsyncParameterizedTracerShim : ParameterizedTracerShim
	{

		// Constructors for ParameterizedTracerShim and packing common stuff calleed by all the Tracer Shims
		public AsyncParameterizedTracerShim(IAgent agent, int probeHashcode, ProbeIdentification probeIdentification, String probeEncoding, IMethodSignature sig)
				                    :base(agent, probeHashcode, probeIdentification, probeEncoding, sig)
		{
		}
		// Constructors for ParameterizedTracerShim and packing common stuff calleed by all the Tracer Shims
		// This constructor is for creating a tracerShim from a tracerShim
		private AsyncParameterizedTracerShim(AsyncParameterizedTracerShim factory)
				                   :base(factory)
		{
		}

		public override ITracerShim createTracerShim()
		{
			return new AsyncParameterizedTracerShim(this);
		}
		
		// finishing a constructor
		public override void finishTrace(Object returnValue)
		{
			// Not sure if this is really a benefit...
			Task task = returnValue as Task;
			// Non-Task values, including null, take the synchronous path below.
			if (task != null)
			{
				// Runs once the task ends in any state; a cancelled task has a null Exception and
				// records no error.
				task.ContinueWith(completedTask =>
						{
					                // Exceptions are wrapped into an AggregateException object - but Introscope expects only one exception
						           // so we pass the base exception
							var aggregateException = completedTask.Exception;
							if (aggregateException != null)
							{
								System.Exception exception = aggregateException.GetBaseException();
								fMethodTracer.IParameterizedMethodTracer_setThrownException(exception);
							}
						    // A plain Task has no Result to bind, and a faulted or cancelled
						    // Task<T> throws on Result; both land in the catch so finishing still
						    // happens.
						    try
						    {
						    	// dynamic property "Result" is used by the Task<TResult> - to read the task's return value
						    	dynamic asyncTask = completedTask;
						           object asyncResult = asyncTask.Result;
						    	// A null result is not pushed, so the tracer gets no return value.
						    	if (asyncResult != null)
						    		pushReturnValue(asyncResult);
							}
							catch (Exception)
							{
						    	// Ignore exception. The task's return value can't be capture.
							}
							// Runs last so the exception and result are recorded first.
							this.fMethodTracer.IMethodTracer_finishTrace();
						});
			}
			else
			{
				pushReturnValue(returnValue);
				fMethodTracer.IMethodTracer_finishTrace();
			}
		}
	}	
}

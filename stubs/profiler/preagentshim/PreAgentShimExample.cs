// Stand-in for the native CLR profiler (outside this project), an example for PreAgentShim: it does by hand
// what the code the profiler inserts at JIT time does around the probe builder's sample methods
// (build/ProbeBuilder/sample), with the encodings that Sample.pbd's directives give, and nothing more. All
// measuring, naming and reporting is the agent's.
using System;
using System.Reflection;
using System.Threading;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.autoprobe.dotnet;
using Sample;

namespace com.melsabex.stubs.profiler.preagentshim
{
	/// <summary>
	/// PreAgentShimExample.exe [seconds]: starts the agent as the profiler's first instrumented method does
	/// (the agent reads IntroscopeAgent.profile from the working folder, or the one the environment variable
	/// com.melsabex.introscope.agentProfile names), then for the given time (default 30 s) calls
	/// Calculator.Add and Calculator.Divide once a second, every third division by zero (it throws). Each
	/// call enters PreAgentShim under the method's function id, with its method and its tracer encoding, and
	/// leaves it with the result or the exception.
	/// </summary>
	public static class PreAgentShimExample
	{
		// The function ids the profiler gives the two methods.
		private const int kAddId = 1;
		private const int kDivideId = 2;

		// The encodings: ",<tracer class>,<parameters>" for each tracer the directives put on the method;
		// Divide's directives trace it with its parameters.
		private static readonly TracerEncoding sAddEncoding = new TracerEncoding(",com.melsabex.introscope.agent.trace.BlamePointTracer,name=Sample|Calculator|Add");
		private static readonly TracerEncoding sDivideEncoding = new TracerEncoding(",com.melsabex.introscope.agent.trace.BlamePointTracer,name=Sample|Calculator|Divide"
			+ ",com.melsabex.introscope.agent.errors.MethodThrewErrorReportingTracer,name=Sample|Calculator|Divide:Errors Per Interval", true);

		public static int Main(string[] args)
		{
			int seconds = args.Length > 0 ? int.Parse(args[0]) : 30;
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(PreAgentShimExample).FullName);
			Calculator calculator = new Calculator();
			for (int i = 0; i < seconds; i++)
			{
				try
				{
					int sum = call(kAddId, calculator.Add, sAddEncoding, calculator, i, 1);
					Console.WriteLine("Add " + sum + ", Divide " + call(kDivideId, calculator.Divide, sDivideEncoding, calculator, 12, i % 3));
				}
				catch (DivideByZeroException e)
				{
					Console.WriteLine("Divide: " + e.Message);
				}
				Thread.Sleep(1000);
			}
			return 0;
		}

		/// <summary>
		/// The method's body, run as instrumented: a shim for the call, loaded with the called object, given
		/// the arguments when the encoding is parameterized, started; then finished with the result, or
		/// with the exception, which goes on to the caller.
		/// </summary>
		private static int call(int id, Func<int, int, int> body, TracerEncoding encoding, Calculator calculator, int a, int b)
		{
			bool traced = PreAgentShim.initTrace(id, body.Method, encoding) > TraceLevel.None;
			if (traced)
			{
				PreAgentShim.loadTrace(calculator);
				if (encoding.isParameterized())
				{
					PreAgentShim.pushTrace(0, a);
					PreAgentShim.pushTrace(1, b);
				}
				PreAgentShim.startTrace();
			}
			int result;
			try
			{
				result = body(a, b);
			}
			catch (Exception e)
			{
				if (traced)
				{
					PreAgentShim.catchTrace(e);
				}
				throw;
			}
			if (traced)
			{
				PreAgentShim.finishTrace(result);
			}
			return result;
		}
	}
}

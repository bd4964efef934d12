using System;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// The blame point of a backend in the high-concurrency transaction structure: its elements
	/// are backend elements and its components sit under "Backends|". The classic tracer of the
	/// same name is trace.BackendTracer.
	/// </summary>
	public class BackendTracer : BlamePointTracer
	{
		private const string kBackendsCategoryPrefix = "Backends|";

		public BackendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		protected internal override int getBlameStatus()
		{
			return BlameTransactionElement.kBackend;
		}

		/// <summary>
		/// A name that already starts with "Backends" is kept as it is, like the classic tracer's.
		/// </summary>
		public override string getComponentName(InvocationData data)
		{
			string resource = formatParameterizedName(data);
			if (!resource.StartsWith("Backends"))
			{
				resource = kBackendsCategoryPrefix + resource;
			}
			return resource;
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kInstance;
		}
	}
}

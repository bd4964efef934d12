/*
 * Tracer that runs when a traced call finishes and replaces a delayed business transaction
 * component owner on the current owner stack with one resolved from the invocation data.
 * startTrace records whether AppMap tracing is on, and finishTrace acts only if it was and the
 * blame stack is not flagged to skip sampling. Owner stack access goes through a name helper built
 * lazily for the "BusinessTransactionComponent" owner type, which AppMapNameHelperFactory maps to
 * BtcNameHelper.
 */
using System;

namespace com.melsabex.introscope.appmap.agent.trace
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using IOSGiClassPlugin = com.melsabex.introscope.agent.activation.IOSGiClassPlugin;
	using IOSGiPlugin = com.melsabex.introscope.agent.activation.IOSGiPlugin;
	using IBlameStack = com.melsabex.introscope.agent.blame.IBlameStack;
	using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;
	using IMetricNameFormatListener = com.melsabex.introscope.agent.trace.IMetricNameFormatListener;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using ReentrancyLevel = com.melsabex.introscope.agent.trace.ReentrancyLevel;
	using ASingleInstanceTracerFactory = com.melsabex.introscope.agent.trace.ASingleInstanceTracerFactory;
	using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
	using SharedCrossProcessData = com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData;
	using IAppMapOwner = com.melsabex.introscope.spec.server.appmap.IAppMapOwner;
	using Module = com.melsabex.util.feedback.Module;
	using AttributeListing = com.melsabex.util.properties.AttributeListing;

	public class AppMapBtcPostParamTracer : ASingleInstanceTracerFactory, IOSGiClassPlugin
	{
		private const string kName = "AppMapBtcPostParamTracer";
		private static readonly Module kModule = new Module(kName);

		private bool fTracingEnabled;
		private bool fIsShutoff;
		private static readonly string kOwnerType = "BusinessTransactionComponent";
		private IAppMapNameHelper fNameHelper;

		public AppMapBtcPostParamTracer()
		{
		}

		public AppMapBtcPostParamTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (!fTracingEnabled)
			{
				return;
			}

			// The component tracer's sampling skip flag on this thread's blame stack decides
			// whether this invocation is ignored.
			IBlameStack stack = data.getStack(getComponentTracer(), true);
			if (getComponentTracer().getSamplingSkipFlag(stack))
			{
				return;
			}

			IAppMapOwner @object = NameHelper.peekCurrentOwnerName();

			// Only a delayed owner is swapped; BtcNameHelper.getOwnerFromData returns one while
			// the business definition is not yet identified. Any other owner is left in place.
			if (@object != null && @object.isDelayedInstance())
			{
				SharedCrossProcessData cache = getSharedProcessDataCache();
				NameHelper.popCurrentOwnerName(cache);

				// If resolution yields null or the null instance, the delayed owner stays popped
				// and nothing takes its place.
				IAppMapOwner newApp = NameHelper.getOwnerFromData(null, data, false);

				if (newApp != null && !newApp.isNullInstance())
				{
					NameHelper.pushCurrentOwnerName(cache, newApp);
				}
			}
		}


		private IAppMapNameHelper NameHelper
		{
			get
			{
				if (fNameHelper == null)
				{
					fNameHelper = AppMapNameHelperFactory.getNameHelper(getAgent(), kOwnerType);
				}
				return fNameHelper;
			}
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// The shutoff check is taken once per start and kept in an instance field that
			// finishTrace reads later.
			fTracingEnabled = !ITracerFactory_isShutoff();
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return fIsShutoff || !AppMapService.hasStarted() || !AppMapService.isAppMapEnabled();
		}

		/// <summary>
		/// Listeners are ignored; this tracer reports no metric names to them.
		/// </summary>
		public override void ITracerFactory_addMetricNameFormatListener(IMetricNameFormatListener metricNameFormatListener)
		{
		}

		protected internal static SharedCrossProcessData getSharedProcessDataCache()
		{
			return ComponentTracer.staticGetCrossProcessDataCache();
		}

		public virtual System.Type getPluginClass()
		{
			return typeof(AppMapBtcPostParamTracer);
		}

		public virtual string getName()
		{
			return typeof(AppMapBtcPostParamTracer).FullName;
		}
	}
}

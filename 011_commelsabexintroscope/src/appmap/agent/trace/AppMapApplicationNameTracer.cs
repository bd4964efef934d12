/*
 * Tracer factory that, around each traced call, resolves an AppMap owner and pushes it onto an
 * IAppMapNameHelper chosen by the ownerType parameter, then pops it when the call finishes.
 * ITracer_startTrace stores in fTracingEnabled whether tracing is active, and ITracer_finishTrace
 * reads it, so the two run as a pair. Owners come from the formatted invocation name, else from
 * the applicationName parameter. Sampling goes through the component tracer's skip flag on the
 * blame stack, so skipped calls push and pop nothing.
 */
using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.activation;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.appmap.agent.trace {

	public class AppMapApplicationNameTracer : ASingleInstanceTracerFactory, IOSGiClassPlugin, IOSGiPlugin {

		private const System.String kName = "AppMapApplicationNameTracer";
		private static readonly Module kModule = new Module(kName);

		/** key to store new app name in data structure 
		 * value is BooleanGlue.kTrue for new name
		 */
		public const System.String kNewAppMapNameKey = "AppMap.NewName";

		private bool fTracingEnabled;
		private bool fIsShutoff;

		/** owner type given by the tracer parameters */
		private System.String fOwnerType;

		private IAppMapNameHelper fNameHelper;

		public AppMapApplicationNameTracer() : base() {
		}

		public AppMapApplicationNameTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject) {
			fOwnerType = base.getParameter("ownerType");
			// Only Application and BusinessTransactionComponent are accepted. A missing or
			// different value shuts the tracer off and is warned about below.
			fIsShutoff = ((fOwnerType == null) || ! "Application".Equals(fOwnerType) && !"BusinessTransactionComponent".Equals(fOwnerType));
			if (! fIsShutoff) {
				try {
					fIsShutoff = false;
				} catch (System.Exception e) {
					getAgent().IAgent_getModuleFeedback().warn(kModule, "Tracer failed initialization");
					getAgent().IAgent_getModuleFeedback().verbose(kModule, "Tracer failed initialization", e);
					fIsShutoff = true;
				}
			}
			if (fIsShutoff) {
				getAgent().IAgent_getModuleFeedback().warn("Tracer " + base.getNameParameter() + " cannot execute because of wrong owner type parameter " + fOwnerType);
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
			if (!fTracingEnabled) {
				return;
			}

			// While the skip flag is set nothing is popped. Only the tracer that became the
			// sampling tracer clears the flag, so nested tracers under a skipped call stay
			// skipped.
			IBlameStack stack = data.getStack(base.getComponentTracer(), true);

			if (base.getComponentTracer().getSamplingSkipFlag(stack)) {
				if (data.getSamplingTracer() == tracerIndex) {
					base.getComponentTracer().setSamplingSkipFlag(stack, false);
				}
				return;
			}

			// A start that found no owner pushed nothing, so there is nothing to pop.
			if (getOwner(data) == null) {
				return;
			}

			SharedCrossProcessData processDataCache = getSharedProcessDataCache();

			// The owner is resolved again rather than stored, so it has to resolve as it did at
			// start for pushes and pops to match.
			getNameHelper().popCurrentOwnerName(processDataCache);
		}

		private IAppMapNameHelper getNameHelper() {
			// Created on first use from fOwnerType, then reused.
			if (fNameHelper == null) {
				fNameHelper = AppMapNameHelperFactory.getNameHelper(getAgent(), fOwnerType);
			}
			return fNameHelper;
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data) {
			// Rechecked on every start because shutoff also depends on AppMapService being started
			// and enabled.
			fTracingEnabled = ! ITracerFactory_isShutoff();
			if (! fTracingEnabled) {
				return;
			}

			IBlameStack stack = data.getStack(base.getComponentTracer(), true);

			if (base.getComponentTracer().getSamplingSkipFlag(stack)) {
				return;
			}

			IAppMapOwner parentOwner = getNameHelper().peekCurrentOwnerName();
			// Only a call with no enclosing owner can begin sampling. If this tracer claims the
			// sampling slot and the counter says to skip, the flag is set and nothing is pushed.
			if (parentOwner == null && base.getComponentTracer().setSamplingTracer(data, tracerIndex) && base.getComponentTracer().checkSamplingCounter()) {
				base.getComponentTracer().setSamplingSkipFlag(stack, true);
				return;
			}

			IAppMapOwner owner = getOwner(data);

			if (owner != null) {
				// The invocation is marked new when there is no enclosing owner or it differs. A
				// repeated owner is still pushed, so the pop in ITracer_finishTrace stays
				// balanced.
				if (parentOwner == null || ! parentOwner.Equals(owner)) {
					data.put(kNewAppMapNameKey, BooleanGlue.kTrue);
				}

				getNameHelper().pushCurrentOwnerName(getSharedProcessDataCache(), owner);
			}
		}

		/// <summary>
		/// Returns the invocation-derived owner, else the configured one, else null; a
		/// null-instance owner counts as none.
		/// </summary>
		protected internal virtual IAppMapOwner getOwner(InvocationData data) {
			IAppMapOwner owner = getOwnerFromInvocationObject(data);
			if (! owner.isNullInstance()) {
				return owner;
			}

			owner = getOwnerFromConfiguration();
			if (owner != null && ! owner.isNullInstance()) {
				return owner;
			}

			return null;
		}

		protected internal virtual IAppMapOwner getOwnerFromInvocationObject(InvocationData data) {
			System.String name = base.formatParameterizedName(data);

			if (name != null) {
				// at this point don't know if this is an externally incoming app or
				// the intermediate level of BTs within the app
				return getNameHelper().getOwnerFromData(name, data, true);
			}

			return getNameHelper().getNullOwner();
		}

		protected internal virtual IAppMapOwner getOwnerFromConfiguration() {
			System.String name = base.getParameter("applicationName");
			if (name != null) {
				return getNameHelper().getOwnerFromData(name, null, true);
			}
			return getNameHelper().getNullOwner();
		}

		protected internal virtual IAppMapOwner getOwnerFromParent() {
			return getNameHelper().peekCurrentOwnerName();
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel() {
			return ReentrancyLevel.kNone;
		}

		public override System.Boolean ITracerFactory_isShutoff() {
			return fIsShutoff || ! AppMapService.hasStarted() || !AppMapService.isAppMapEnabled();
		}

		public override void ITracerFactory_addMetricNameFormatListener(IMetricNameFormatListener metricNameFormatListener) {
		}

		protected internal static SharedCrossProcessData getSharedProcessDataCache() {
			return ComponentTracer.staticGetCrossProcessDataCache();
		}

		public virtual System.Type getPluginClass() {
			return typeof(AppMapApplicationNameTracer);
		}

		public virtual System.String getName() {
			return typeof(AppMapApplicationNameTracer).FullName;
		}
	}
}

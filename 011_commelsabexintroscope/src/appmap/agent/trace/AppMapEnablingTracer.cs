/*
 * Marks each traced call with a named application-map component on the component tracer's blame
 * stack, and removes it when the call finishes. The factory hands out itself as the tracer for
 * every index, so instance fields are shared by all invocations, while per-call progress lives in
 * InvocationData under the tracer index. startTrace checks the gates, formats the component name,
 * records the caller's host, process and agent in the cross-process data, adds the component with
 * its sequence id and node type, and may push a metric-name map. finishTrace removes the component
 * and pops that map; bit flags let its finally block undo whatever removal left behind. Formatted
 * metric names reach a thread-local helper through notifyFormatting.
 */
using System;
using System.Net.Sockets;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.activation;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.socket;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util;

namespace com.melsabex.introscope.appmap.agent.trace
{
	public class AppMapEnablingTracer:ABundledTracerFactory, ITracer, IMetricNameFormatListener, IOSGiClassPlugin, IOSGiPlugin
	{
		
		
		private const System.String kName = "AppMapEnablingTracer";
		private static readonly Module kModule = new Module(kName);
		/// <summary>
		/// Returned by getUrl when no custom name formatter is configured.
		/// </summary>
		private const System.String kNoUrlFormatterResult = "None";
		/// <summary>
		/// Passed to the custom formatter so it produces the URL text for the current invocation.
		/// </summary>
		private const System.String kUrlFormatPlaceholder = "{url}";
		/// <summary>
		/// The constructor compares this parameter with kBoundaryTypeBackend, case-sensitively, to
		/// set fIsBackend.
		/// </summary>
		private const System.String kBoundaryType = "boundaryType";
		private const System.String kBoundaryTypeBackend = "Backend";
		
		/// <summary>
		/// Starts true so that an instance built by the parameterless constructor, or whose
		/// initialization failed, reports itself shut off.
		/// </summary>
		private bool fShutoff = true;
		/// <summary>
		/// Recomputed at the top of every startTrace; since one instance serves all invocations,
		/// the value is shared between them.
		/// </summary>
		private bool fTracingEnabled;
		
		/// <summary>
		/// Lazily read from the "nodeLevel" parameter; while it is null the parameter is read again
		/// on each access.
		/// </summary>
		private System.String fStackTypeHierarchyLevelString;
		private System.String fStackTypeOwnerTypeString;

		/// <summary>
		/// Value of the "nodeType" parameter, put into every added component's map and compared
		/// with "Database" by DatabaseCallback.
		/// </summary>
		private System.String fNodeType;
		
		private IAppMapDecisionSupportBean fOracle;
		/// <summary>
		/// Refreshed in startTrace before the component name is formatted, and reused by
		/// finishTrace for its trace messages.
		/// </summary>
		private bool fIsTraceEnabled;
		private IModuleFeedbackChannel fFeedback;
		/// <summary>
		/// True only when the boundaryType parameter is exactly "Backend"; backend tracers bypass
		/// the intermediate-node gate and skip a component that is already the last one on the
		/// stack.
		/// </summary>
		private bool fIsBackend;
		
		
		/// <summary>
		/// Bit flags kept per tracer index in InvocationData. After a start that pushed metrics the
		/// state is 1; a successful removal ORs in 2 giving 3, and popping metrics clears bit 1
		/// leaving 2.
		/// </summary>
		private const int kNoOperationsPerformed = 0;
		private const int kAddedMetrics = 1;
		private const int kRemovedComponent = 2;
		
		
		
		public AppMapEnablingTracer()
		{
			fIsBackend = false;
		}
		
		/// <summary>
		/// Initialization failure leaves the tracer shut off instead of throwing out of the
		/// constructor.
		/// </summary>
		public AppMapEnablingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{

            try {

                fFeedback = agent.IAgent_getModuleFeedback();
			    fOracle = AppMapService.getOracleInstance();
    			
			    fShutoff = (false);

            } catch (System.Exception e) {
                // The logging has its own try so that a failure while reporting cannot escape the
                // constructor.
                try {
                    this.getAgent().IAgent_getModuleFeedback().warn(kModule, "Tracer failed initialization");
                    this.getAgent().IAgent_getModuleFeedback().verbose(kModule, "Tracer failed initialization", e);
                } catch (System.Exception) {
                }
                fShutoff = true;
            }

            if (!fShutoff) {
                fNodeType = this.getParameter("nodeType");
                System.String boundary = this.getParameter(kBoundaryType);
                if ((System.Object) boundary != null && boundary.Equals(kBoundaryTypeBackend)) {
                    fIsBackend = true;
                } else {
                    fIsBackend = false;
                }
                // A null stack type keeps the tracer shut off; getStackType has already logged a
                // warning naming the bad nodeLevel/ownerType pair.
                fShutoff = fShutoff | (this.getStackType() == null);

            } else {
                fIsBackend = false;
            }
    
        }

		public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
		{
			// The same instance serves every tracer index, so anything per call must be stored in
			// InvocationData.
			return this;
		}
		
		
		/// <summary>
		/// Nothing to release because allocation hands out this shared instance.
		/// </summary>
		public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
		{
		}
		
		
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}
		
		
		public override bool ITracerFactory_isShutoff()
		{
			// Evaluated on every call, so the tracer follows AppMapService being started, enabled
			// or disabled at runtime.
			return fShutoff || !AppMapService.hasStarted() || !AppMapService.isAppMapEnabled();
		}
		
		
		public virtual void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// Null when startTrace stored no component at this index, for example when a gate
			// returned early or a repeated backend component was skipped.
			String mapComponent = data.getComponentNameAt(tracerIndex);
			if (mapComponent != null)
			{
				try
				{
					try
					{
						IStackType stackType = this.getStackType();
						
						IBlameStack stack = data.getStack(this.getComponentTracer(), true);
						
						// The callback lets the component tracer ask for extra parameters, such as
						// the database URL, while this invocation's data is still available.
						this.getComponentTracer().removeMapComponent(stack, stackType, mapComponent, new DatabaseCallback(this, data));
						// Recording the removal stops the finally block from popping the component
						// a second time.
						data.setAppMapTransactionalStateAt((int) data.getAppMapTransactionalStateAt(tracerIndex) | kRemovedComponent, tracerIndex);
						if (AppMapService.areMetricsEnabled())
						{
							if (fIsTraceEnabled)
							{
								fFeedback.trace(kModule, "popping metrics for " + mapComponent);
							}
							this.popMetricNamesMap(stackType);
							// Clearing kAddedMetrics stops the finally block from popping the
							// metric map again.
							data.setAppMapTransactionalStateAt((int) data.getAppMapTransactionalStateAt(tracerIndex) & ~kAddedMetrics, tracerIndex);
						}
					}
					catch (System.Threading.ThreadAbortException e)
					{
						// Thread aborts are rethrown; any other exception skips the rest of this
						// block, and the finally block below undoes the work.
						throw e;
					}
				}
				finally
				{
					
					// If removeMapComponent threw, bit 2 is still clear and the component is
					// popped here; if the metric pop did not run, bit 1 is still set. With state 1
					// and a throwing removal, both undo steps run.
					int tracingState = data.getAppMapTransactionalStateAt(tracerIndex);
					if (mapComponent != null || tracingState != kNoOperationsPerformed)
					{
						bool undoMetrics = ((tracingState & kAddedMetrics) == kAddedMetrics);
						bool undoComponent = (mapComponent != null && (tracingState & kRemovedComponent) != kRemovedComponent);
						if (undoMetrics || undoComponent)
						{
							IStackType stackType = this.getStackType();
							if (undoMetrics)
							{
								try
								{
									this.popMetricNamesMap(stackType);
								}
								catch (System.Threading.ThreadAbortException e)
								{
									throw e;
								}
								catch (System.Exception)
								{
                                    /* ignored */
								}
							}

							if (undoComponent)
							{
								IBlameStack stack = data.getStack(this.getComponentTracer(), true);
								this.getComponentTracer().popMapComponent(stack, stackType, mapComponent);
							}
						}
					}
				}
			}
		}

		public virtual void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			
			
			// Reset first so that bits left at this index by an earlier call cannot trigger an
			// undo in finishTrace.
			data.setAppMapTransactionalStateAt(kNoOperationsPerformed, tracerIndex);
			fTracingEnabled = !ITracerFactory_isShutoff();
			
			if (!fTracingEnabled)
			{
				return ;
			}
			
			IBlameStack stack = data.getStack(this.getComponentTracer(), true);
			
			// Sampled-out stacks get no component.
			if (this.getComponentTracer().getSamplingSkipFlag(stack))
			{
				return ;
			}
			
			// A non-backend tracer goes on only when intermediate nodes are enabled or the
			// invocation carries an "AppMap.NewName" value.
			if (!fIsBackend && !AppMapService.isIntermediateNodesEnabled() && data.get_Renamed("AppMap.NewName") == null)
			{
				return;
			}

			
			// Must be set before getMapComponent, which logs with it.
			fIsTraceEnabled = this.getAgent().IAgent_getModuleFeedback().isTraceEnabled(kModule);
			
			IStackType stackType = this.getStackType();
	
			String mapComponent = getMapComponent(data);
			
			// A backend tracer re-entered for the same component does not stack it twice; nothing
			// is stored at this index, so finishTrace does nothing.
			if (fIsBackend && this.getComponentTracer().peekLastMapComponentWasMe(stack, stackType, mapComponent))
			{
				if (fIsTraceEnabled)
				{
					fFeedback.trace(kModule, "MapEnablingTracer(" + this.getStackTypeOwnerTypeString() + "): skipping component " + mapComponent);
				}
			} else {
            
				String[] hap = this.getAgent().IAgent_getHostProcessAgentTriplet();
				SharedCrossProcessData processData;
				// A result without exactly three entries (host, process, agent) is only
				// trace-logged, and the calling fields in the cross-process data are left
				// unchanged.
				if (hap.Length != 3)
				{
					if (fIsTraceEnabled)
					{
						fFeedback.trace(kModule, "MapEnablingTracer: error while accessing agent name. MapTracer may not run correctly for " + mapComponent);
					}
				} else {
					processData = getSharedProcessDataCache();
					AppMapCrossProcessHelper.setCallingHost(processData, hap[0]);
					AppMapCrossProcessHelper.setCallingProcess(processData, hap[1]);
					AppMapCrossProcessHelper.setCallingAgent(processData, hap[2]);
				}

				// The map holds at most the two entries added below.
				HashMapGlue map = new HashMapGlue(3);
				/*
				since we are a blame tracer, we should make sure that only things that are current to the transaction 
				go into this map.
				*/
				System.String id = fetchCurentOutgoingSeqId();
				String key = "OutgoingSeqNo";
				if (id != null)
				{
					map.put(key, id);
				}
				
				map.put("nodeType", fNodeType);
				
				this.getComponentTracer().addMapComponent(stack, stackType, mapComponent, map);
				// finishTrace reads this name back to know which component to remove.
				data.setComponentNameAt(mapComponent, tracerIndex);
				
				if (AppMapService.areMetricsEnabled())
				{
					// The candidate is keyed by the component name, owner type, hierarchy level
					// and the probe's class, method and descriptor.
					AUniqueCandidate candidate = getUniqueCandidateMetricSet(data, mapComponent);
					this.pushMetricNamesMapNoCheckUniqueness(stackType, candidate);
					data.setAppMapTransactionalStateAt((int) data.getAppMapTransactionalStateAt(tracerIndex) | kAddedMetrics, tracerIndex);
				}
			}
		}
		
		
		private System.Object getUrl(InvocationData data)
		{
			// Called by DatabaseCallback to obtain the connection text.
			INameFormatter formatter = this.getCustomNameFormatter();
			if (formatter != null)
			{
				String placeholder = kUrlFormatPlaceholder;
				return formatter.INameFormatter_format(placeholder, data);
			}
			return kNoUrlFormatterResult;
		}
		
		
		private AUniqueCandidate getUniqueCandidateMetricSet(InvocationData data, System.String component)
		{
			AUniqueCandidate uniqueCandidateMetricSet = AUniqueCandidate.getInstance(component, this.getStackTypeOwnerTypeString(), this.getStackTypeHierarchyLevelString(), data.getProbeInformation().getProbeIdentification().getRuntimePackageAndClassName(), data.getProbeInformation().getProbeIdentification().getProbeMethodName(), data.getProbeInformation().getProbeIdentification().getProbeMethodDescriptor());
			return uniqueCandidateMetricSet;
		}
		
		
		private System.String getStackTypeHierarchyLevelString()
		{
			if (fStackTypeHierarchyLevelString == null) {
				fStackTypeHierarchyLevelString = this.getParameter("nodeLevel");
			}
			return fStackTypeHierarchyLevelString;
		}
		
		
		private System.String getStackTypeOwnerTypeString()
		{
			if (fStackTypeOwnerTypeString == null) {
				fStackTypeOwnerTypeString = this.getParameter("ownerType");
			}
			return fStackTypeOwnerTypeString;
		}
		
		
		private IStackType getStackType()
		{
			// Not cached, so every call queries AppMapService again and logs the warning again
			// while the result is null.
			IStackType result = AppMapService.getStackType(getStackTypeHierarchyLevelString(), getStackTypeOwnerTypeString());
			if (result == null) {
				ProbeIdentification probe = this.getProbeIdentification();
				this.getAgent().IAgent_getModuleFeedback().warn(kModule, "Tracer " + probe.getRuntimePackageAndClassName() + "." + probe.getProbeMethodName() + probe.getProbeMethodDescriptor() + " does not have correct parameters [nodeLevel, ownerType] " + getStackTypeHierarchyLevelString() + ";" + getStackTypeOwnerTypeString());
			}
			return result;
		}
		
		
		private System.String fetchCurentOutgoingSeqId()
		{
			// Returns null when there is no cross-process data or no sequence id; startTrace then
			// leaves OutgoingSeqNo out of the map.
			SharedCrossProcessData processData = getSharedProcessDataCache();
			System.String id = null;
			if (processData != null)
			{
				SequenceId sequenceId = (SequenceId) processData.getSeqID();
				if (sequenceId != null)
				{
					id = sequenceId.getSequenceIdOutgoingFormat();
				}
			}
			return id;
		}
		
		
		private System.String getMapComponent(InvocationData data)
		{
			System.String mapComponent = this.formatParameterizedName(data);
			if (fIsTraceEnabled)
			{
				fFeedback.trace(kModule, "running for component " + mapComponent + ";" + this.getStackTypeOwnerTypeString() + ";" + this.getStackTypeHierarchyLevelString());
			}
			return mapComponent;
		}


        public virtual void notifyFormatting(String nameParameter, String result) {

            // Formatted names are recorded in the thread-local helper only while the tracer is
            // active and metrics are enabled.
            if (this.ITracerFactory_isShutoff() || !AppMapService.areMetricsEnabled()) {
                return;
            }
            MetricNamesThreadLocalHelper.addMetricName(nameParameter, result, this.getAgent().IAgent_getModuleFeedback());
        }


		/*
		We need to screen out StackApp's metric collection methods, because otherwise we'll get the same metric collected more 
		times than the metric collector actually dependably forecasts.
		*/
		private void popMetricNamesMap(IStackType myType)
		{
			// Push and pop both act only for the class-method stack type, so they stay paired;
			// every other stack type is a no-op.
			if (myType == AppMapService.kStackTypeClassMethodApp)
			{
				MetricNamesThreadLocalHelper.popMetricNamesMap();
			}
		}

		private void pushMetricNamesMapNoCheckUniqueness(IStackType myType, IUniqueCandidate candidate)
		{
			if (myType == AppMapService.kStackTypeClassMethodApp)
			{
				MetricNamesThreadLocalHelper.pushActiveMetricNameMap(candidate);
			}
		}


        /// <summary>
        /// Listener registration requests are accepted and ignored.
        /// </summary>
        public override void ITracerFactory_addMetricNameFormatListener(IMetricNameFormatListener metricNameFormatListener)  { }


        /// <summary>
        /// The data comes from a static cache on ComponentTracer rather than from this instance.
        /// </summary>
        protected internal static SharedCrossProcessData getSharedProcessDataCache() {
            return ComponentTracer.staticGetCrossProcessDataCache();
        }
		
		
		public virtual System.Type getPluginClass()
		{
			return typeof(AppMapEnablingTracer);
		}
		
		
		public virtual System.String getName()
		{
			return typeof(AppMapEnablingTracer).FullName;
		}




		private class DatabaseCallback:IComponentParameterCallback
		{
			private AppMapEnablingTracer enclosingInstance;
			/// <summary>
			/// Holds the invocation being finished, so that the URL is formatted against that call.
			/// </summary>
			private InvocationData fData;

			private void InitBlock(AppMapEnablingTracer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			public AppMapEnablingTracer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			internal DatabaseCallback(AppMapEnablingTracer enclosingInstance, InvocationData data)
			{
				InitBlock(enclosingInstance);
				fData = data;
			}

			public virtual void IComponentParameterCallback_addParameters(MapGlue parameters)
			{
				// Only database nodes with Catalyst integration enabled get a "DatabaseConnection"
				// entry; a formatting failure is trace-logged and swallowed so the component
				// removal can go on.
				if (parameters != null && AppMapService.isCatalystIntegrationEnabled() && Enclosing_Instance.fNodeType.Equals("Database"))
				{
					try
					{
						parameters.put("DatabaseConnection", Enclosing_Instance.getUrl(fData));
					}
					catch (System.Exception e)
					{
						if (Enclosing_Instance.fFeedback.isTraceEnabled(kModule))
						{
							Enclosing_Instance.fFeedback.trace(kModule, "Cannot get Database information:" + e.Message);
						}
					}
				}
			}
		}
	}
}

/*
 * Frontend tracer base for business transactions, naming components after the IBizTrx stored under
 * "BusinessTrxData" in the invocation data. The lite start methods store the wall-clock start and
 * push the component on the blame stack. The matching finish methods snapshot the stack, record
 * elapsed time and one incident into a per-thread cached accumulator group, add
 * business-definition root parameters, and then pop the component. Errors go to a component errors
 * counter through checkForErrors. All accumulators are created through the business-transaction
 * getters of the data accumulator factory.
 */
using System;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.stat.cache;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.errors;
using com.melsabex.dotnetglue.java;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace.biz.trx
{
	/// <summary>Provides a base class for BizTrxTracers to help eliminate duplicate code among all of the BizTrxTracers</summary>
	public abstract class BizTrxAbstractTracer:FrontendTracer, IBizTrxTracer
	{
		public BizTrxAbstractTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

        internal protected override string getComponentName(InvocationData data)
		{
			// Business transactions don't want to sample; an identified one is named after its definition
			IBizTrx bizTrx = (IBizTrx) data.get_Renamed("BusinessTrxData");
			// Example: with a BusinessTrxData entry, the name is the definition's full name;
			// without one, it is the parameterized name from the invocation.
			return bizTrx != null ? bizTrx.getBizFullName() : formatParameterizedName(data);
		}

        /// <summary>
        /// Besides pushing the component, this marks it so stall and error metrics propagate for it
        /// on this blame stack.
        /// </summary>
        internal protected override void addComponentToBlameStack(string component, InvocationData data)
        {
            ComponentTracer componentTracer = getComponentTracer();
            IBlameStack blameStack = data.getStack(componentTracer, true);
            componentTracer.addComponent(blameStack, component);
            componentTracer.setComponentMetricPropagateFlag(blameStack, component, IBoundaryBlameStack_Fields.kMetricPropagateStallAndError);
        }

        /// <summary>
        /// Stores the wall-clock start before pushing, because the finish methods read the elapsed
        /// time from it. Each call must be paired with a finish that pops the same component.
        /// </summary>
        internal protected virtual void doStartBlamePointTraceSimpleLite(int tracerIndex, InvocationData data, System.String component)
        {
            ComponentTracer componentTracer = getComponentTracer();
            IBlameStack blameStack = data.getStack(componentTracer, true);

            data.storeWallClockStartTime();
            componentTracer.addComponent(blameStack, component);
        }

        /// <summary>
        /// Same steps as the simple variant; kept separate so subclasses can override each path on
        /// its own.
        /// </summary>
        internal protected virtual void doStartBlamePointTraceLite(int tracerIndex, InvocationData data, System.String component)
        {
            ComponentTracer componentTracer = getComponentTracer();
            IBlameStack blameStack = data.getStack(componentTracer, true);

            data.storeWallClockStartTime();
            componentTracer.addComponent(blameStack, component);
        }

        internal protected virtual void doFinishBlamePointTraceLite(int tracerIndex, InvocationData data, System.String component)
		{
			ComponentTracer componentTracer = getComponentTracer();
			IBlameStack blameStack = data.getStack(componentTracer, false);
            // The snapshot is taken while the component is still on the stack, so the recorded
            // metrics are attributed to a stack that includes it.
            BlameStackSnapshot blameStackSnapshot = componentTracer.getSnapshot(blameStack, component);

            BlamePointTracer.DataAccumulatorGroup metricGroup = getAccumulatorGroupLite(component);

            metricGroup.timerAccumulator.IIntegerAggregatingDataAccumulator_recordDataPoint(data.getWallClockElapsedTimeAsInt(), blameStackSnapshot);
            metricGroup.perIntervalAccumulator.ILongIntervalCounterDataAccumulator_addSingleIncident(blameStackSnapshot);
            // Update the errors accumulator here to tick the per-second errors count; otherwise, it never gets ticked
            if(shouldForceStandardBlameMetrics() && (metricGroup.errorsAccumulator != null))
            {
                metricGroup.errorsAccumulator.forceMetricToExist(blameStackSnapshot);
            }
            // Parameters are added before the component is popped.
            addBusinessDefinitionParameters(data);
            componentTracer.removeComponent(blameStack, component);
        }

        /// <summary>
        /// The snapshot and metrics use component, but the pop uses oldComponent. oldComponent must
        /// be the name pushed at start, or the stack is left unbalanced.
        /// </summary>
        internal protected virtual void doFinishBlamePointTraceSimpleLite(int tracerIndex, InvocationData data, System.String component, System.String oldComponent)
        {
            ComponentTracer componentTracer = getComponentTracer();
            IBlameStack blameStack = data.getStack(componentTracer, false);
            BlameStackSnapshot blameStackSnapshot = componentTracer.getSnapshot(blameStack, component);

            BlamePointTracer.DataAccumulatorGroup metricGroup = getAccumulatorGroupLite(component);

            metricGroup.timerAccumulator.IIntegerAggregatingDataAccumulator_recordDataPoint(data.getWallClockElapsedTimeAsInt(), blameStackSnapshot);
            metricGroup.perIntervalAccumulator.ILongIntervalCounterDataAccumulator_addSingleIncident(blameStackSnapshot);
            // Update the errors accumulator here to tick the per-second errors count; otherwise, it never gets ticked
            if (shouldForceStandardBlameMetrics() && (metricGroup.errorsAccumulator != null))
            {
                metricGroup.errorsAccumulator.forceMetricToExist(blameStackSnapshot);
            }
            addBusinessDefinitionParameters(data);
            componentTracer.removeComponent(blameStack, oldComponent);
        }

        /// <summary>
        /// Used when no business transaction matched: it only pops the component and records
        /// nothing.
        /// </summary>
        internal protected virtual void doFinishBlamePointTraceNoMatch(int tracerIndex, InvocationData data, System.String component)
        {
            ComponentTracer componentTracer = getComponentTracer();
            IBlameStack blameStack = data.getStack(componentTracer, false);
            componentTracer.removeComponent(blameStack, component);
        }

        internal protected override void doFinishBlamePointTrace(int tracerIndex, InvocationData data, System.String component)
		{
			// The business-definition parameters are added before the base finish runs.
			addBusinessDefinitionParameters(data);
			base.doFinishBlamePointTrace(tracerIndex, data, component);
		}

		/// <summary>
		/// Groups are cached per thread, keyed by component. The map is trusted only while its
		/// removal key equals the factory's current one; otherwise the cache is reinitialized with
		/// the current key. A missing or discarded group is created and cached.
		/// </summary>
		private BlamePointTracer.DataAccumulatorGroup getAccumulatorGroupLite(System.String component)
        {
            BlamePointTracer.DataAccumulatorGroup metricGroup = null;
            MapGlue metricGroupsMap = null;
            if (metricGroupContainerCache.getRemovalKey() == DataAccumulatorFactory.getRemovalMetricKey())
            {
                metricGroupsMap = metricGroupContainerCache.getThreadLocalMap();
                metricGroup = (BlamePointTracer.DataAccumulatorGroup)metricGroupsMap.getValue(component);
                //When getting metric group from cache and previously this metricgroup is used to trace HTTP URLConnection 
                //when no JDBC probe is in this transaction, we need to reset the metric group to avoid used old JDBC concurrent metric
                if (metricGroup != null && metricGroup.concurrentInvocationAccumulator != null)
                {
                    metricGroup = null;
                }
            }
            else
            {
                metricGroupContainerCache.initialize(DataAccumulatorFactory.getRemovalMetricKey());
                metricGroupsMap = metricGroupContainerCache.getThreadLocalMap();
            }
            if (metricGroup == null)
            {
                metricGroup = createAccumulatorGroupLite(component);

                // Cache the metric group
                metricGroupsMap.put(component, metricGroup);
            }
            return metricGroup;
        }

        /// <summary>
        /// Does nothing when the removal key is stale, because the next lookup reinitializes the
        /// cache and never reads the old map.
        /// </summary>
        internal protected virtual void resetAccumulatorGroup(System.String component)
        {
            MapGlue metricGroupsMap = null;
            if (metricGroupContainerCache.getRemovalKey() == DataAccumulatorFactory.getRemovalMetricKey())
            {
                metricGroupsMap = metricGroupContainerCache.getThreadLocalMap();
                metricGroupsMap.remove(component);
            }
        }

        /// <summary>
        /// Creates timer and per-interval accumulators, plus an errors accumulator only when
        /// standard blame metrics are forced. The resulting list is registered with the metric
        /// recording administrator under the component name.
        /// </summary>
        private BlamePointTracer.DataAccumulatorGroup createAccumulatorGroupLite(System.String component)
        {
            // Avoid using getMetricDataCollection() for performance reasons.  We know the exact capacity we need.
            ArrayListGlue metricDataCollection = new ArrayListGlue(3);
            BlamePointTracer.DataAccumulatorGroup metricGroup = new BlamePointTracer.DataAccumulatorGroup();

            metricGroup.timerAccumulator = createTimerDataAccumulator(getTimerMetricName(component));
            metricDataCollection.add(metricGroup.timerAccumulator.IDataAccumulator_getMetric());
            metricGroup.perIntervalAccumulator = createPerIntervalDataAccumulator(getPerIntervalMetricName(component));
            metricDataCollection.add(metricGroup.perIntervalAccumulator.IDataAccumulator_getMetric());

            if (shouldForceStandardBlameMetrics())
            {
                metricGroup.errorsAccumulator = createErrorsDataAccumulator(getErrorsMetricName(component));
                metricDataCollection.add(metricGroup.errorsAccumulator.IDataAccumulator_getMetric());
            }

            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(component, metricDataCollection);

            return metricGroup;
        }

        /// <summary>
        /// Requires BusinessTrxData to be present, as the assertion states. It adds the full
        /// definition name and the transaction name as root parameters of the current blame stack.
        /// </summary>
        public virtual void addBusinessDefinitionParameters(InvocationData data)
        {
            IBizTrx transactionConfigurationInfo = (IBizTrx) data.get_Renamed("BusinessTrxData");
            com.melsabex.wilyassert.Assertion.melsabexAssert(transactionConfigurationInfo != null);
            ComponentTracer componentTracer = getComponentTracer();
            IBlameStack blameStack = data.getStack(componentTracer, false);
            componentTracer.addRootParameter(blameStack, "Business Definition", transactionConfigurationInfo.getBizFullName());
            componentTracer.addRootParameter(blameStack, "CEM Business Transaction", transactionConfigurationInfo.getBizTrxName());
        }

        /// <summary>
        /// Acts only when the invocation threw and a component is known. The error counter is
        /// incremented only if flagErrorInManagedApplication accepts the message.
        /// </summary>
        internal protected virtual void checkForErrors(System.String component, InvocationData data)
        {
            // If there was an exception, increment the error metric
            if (data.hasInvocationThrownException())
            {
                System.Exception e;
                if (Log.out_Renamed.isDebugEnabled())
                {
                    ProbeIdentification probeIdentification = data.getProbeInformation().getProbeIdentification();
                    Log.out_Renamed.debug("Business Transaction Error Reporter: " + probeIdentification.getRuntimeFullClassName() + "." + probeIdentification.getProbeMethodName() + " threw an exception");
                }
                e = data.getInvocationThrownException();

                if (component != null)
                {
                    // Example: component "A" with an InvalidOperationException saying "bad" gives
                    // "A: System.InvalidOperationException: bad".
                    String errorMessage = component + ": " + e.GetType().FullName + ": " + e.Message;
                    if (ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(errorMessage))
                    {
                        try
                        {
                            String metricName = component + KMetricNameConstants.kErrorsMetricSuffix;
                            getDataAccumulatorFactory().getLongIntervalCounterDataAccumulator(metricName).ILongIntervalCounterDataAccumulator_addSingleIncident();
                        }
                        catch (ESEException)
                        {
                            // An ESEException here is turned into an assertion failure; the
                            // counter is not incremented.
                            com.melsabex.wilyassert.Assertion.melsabexFail("Metric type conflict");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These overrides route every accumulator kind to the business-transaction getters of the
        /// factory.
        /// </summary>
        internal protected override IIntegerAggregatingDataAccumulator createTimerDataAccumulator(System.String formattedMetricName)
        {
            return getDataAccumulatorFactory().safeGetBizTrxIntegerAverageDataAccumulator(formattedMetricName);
        }

        // Creates a per-interval data accumulator
        internal protected override ILongIntervalCounterDataAccumulator createPerIntervalDataAccumulator(System.String formattedMetricName)
        {
            return getDataAccumulatorFactory().safeGetBizTrxLongIntervalCounterDataAccumulator(formattedMetricName);
        }

        // Creates a concurrent invocation data accumulator
        internal protected override IIntegerFluctuatingCounterDataAccumulator createConcurrentInvocationDataAccumulator(System.String formattedMetricName)
        {
            return getDataAccumulatorFactory().safeGetBizTrxIntegerFluctuatingCounterDataAccumulator(formattedMetricName);
        }

        // Creates an errors data accumulator
        internal protected override ILongIntervalCounterDataAccumulator createErrorsDataAccumulator(System.String formattedMetricName)  
        {
            // Uses the same getter as per-interval accumulators; only the metric name tells them
            // apart.
            return getDataAccumulatorFactory().safeGetBizTrxLongIntervalCounterDataAccumulator(formattedMetricName);
        }

        // Creates a stalls data accumulator
        internal protected override IIntegerFluctuatingCounterDataAccumulator createStallsDataAccumulator(System.String formattedMetricName)  
        {
            return getDataAccumulatorFactory().safeGetBizTrxIntegerAggregatingFluctuatingCounterDataAccumulator(formattedMetricName);
        }
	}
}

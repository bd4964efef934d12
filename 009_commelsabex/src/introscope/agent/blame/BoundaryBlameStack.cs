/*
 * Keeps a per-thread blame stack that knows a front boundary (head) and an end boundary (backend),
 * and counts "Errors Per Interval" metrics against whichever boundary is current. Starting
 * boundaries come from the current thread's IBoundaryBlameStackHelper, which also registers this
 * stack. The helper is told each time a frontend or backend is set or popped. Components pushed
 * while in the backend are counted, so pops can tell when the backend itself is left. Features are
 * told about new boundaries. Vetoed names stop errors on those boundaries from being counted.
 * Nearly all public members lock on getLock().
 */
using System;

namespace com.melsabex.introscope.agent.blame
{
	using BlameStackFeatureBlameStack = com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureBlameStack;
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using BlameStackFeatureStackEntry = com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureStackEntry;
	using IBlameStackFeature = com.melsabex.introscope.agent.blamestackfeature.IBlameStackFeature;
	using IBoundaryBlameStackFeature = com.melsabex.introscope.agent.blamestackfeature.IBoundaryBlameStackFeature;
    using IEventReceiver = com.melsabex.introscope.agent.blamestackfeature.IEventReceiver;
    using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
    using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
    using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
    using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
    using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
    using ILongIntervalCounterDataAccumulator = com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator;
    using IBoundaryBlameStackHelper = com.melsabex.introscope.agent.trace.cas.IBoundaryBlameStackHelper;
	
	public sealed class BoundaryBlameStack:BlameStackFeatureBlameStack, IBoundaryBlameStack
	{
		/// <summary>
		/// Appended to boundary names to form error metric names, for example "A" becomes "A:Errors
		/// Per Interval".
		/// </summary>
		private const String kErrorsMetricSuffix = ":Errors Per Interval";
		
		private String fHeadNode;
        /// <summary>
        /// Starts equal to the inherited frontend, so errors on that frontend are not counted until
        /// the veto changes.
        /// </summary>
        private String fVetoedFrontend;
		/// <summary>
		/// Names whose error metrics are also touched whenever a head error is counted. These are
		/// earlier heads plus components flagged for propagation.
		/// </summary>
		private ListGlue fPropagateErrorNodes;
		private String fBackend;
        private String fVetoedBackend;
		private String fTailNodeName;
		private String[] fDefaultBackendData;
		/// <summary>
		/// The number of components pushed since entering the backend. This count decides whether a
		/// pop leaves the backend.
		/// </summary>
		private int fComponentsPastTail;
		private ILongIntervalCounterDataAccumulator fHeadErrorAccumulator;
		private MapGlue fPropagatedErrorAccumulators;
		private ILongIntervalCounterDataAccumulator fTailErrorAccumulator;
		/// <summary>
		/// Set once the backend has been popped. It lets the next setEndBoundary or
		/// setDefaultBackendComponent replace fBackend.
		/// </summary>
		private bool fUnsetTail;
		private bool fInBackend;
		private IBoundaryBlameStackHelper fHelper;
		
		public BoundaryBlameStack(ListGlue featureFactories):this(featureFactories, com.melsabex.introscope.agent.blamestackfeature.AgentEventReceiver.INSTANCE)
		{
		}
		
        public BoundaryBlameStack(ListGlue featureFactories, IEventReceiver receiver):base(featureFactories, receiver)
		{
			initialize();
		}
		
		/// <summary>
		/// Runs from the constructor and again after the base tearDown, so a reused stack starts
		/// from the thread helper's current boundaries with empty propagation lists and no cached
		/// accumulators.
		/// </summary>
		private void  initialize()
		{
			fHelper = ComponentTracer.getDefaultBoundaryBlameStackHelperProvider().getCurrentThreadHelper();
			fHelper.setBoundaryBlameStack(this);

			fHeadNode = fHelper.getFrontend();
            fVetoedFrontend = fHeadNode;
			fPropagateErrorNodes = new ArrayListGlue();
			fBackend = fHelper.getBackend();
            fVetoedBackend = fBackend;
			fTailNodeName = null;
			fDefaultBackendData = null;
			fComponentsPastTail = 0;
			fUnsetTail = false;
			fInBackend = fHelper.isInBackend();
			fHeadErrorAccumulator = null;
			fTailErrorAccumulator = null;
			fPropagatedErrorAccumulators = new HashMapGlue();
		}
		
		private void  ensureBounds(String component)
		{
			if (fInBackend)
			{
				fComponentsPastTail++;
				return;
			}
		}
		
		private ILongIntervalCounterDataAccumulator getAccumulator(String name)
		{
			try
			{
				ILongIntervalCounterDataAccumulator returnValue = AgentShim.getAgent().IAgent_getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(name);
				return returnValue;
			}
			catch (AgentNotAvailableException agentNotYetSetException)
			{
				AgentShim.handleError("Help, I've fallen and I can't get up!", agentNotYetSetException);
				// Callers skip counting when null is returned.
				return null;
			}
		}
		
		/// <summary>
		/// Picks the head while not in the backend and the backend while in it. With no head, it
		/// returns the backend whether or not it is active. Example: head A, backend B, in backend
		/// gives B; no head and no backend gives null.
		/// </summary>
		public override String getBoundaryComponent()
		{
			lock (getLock())
			{
				String reqString = null;
				
				if (fHeadNode != null)
				{
					if (!fInBackend)
					{
						reqString = fHeadNode;
					}
					else
					{
						reqString = fBackend;
					}
				}
				else if (fBackend != null)
				{
					reqString = fBackend;
				}
				return reqString;
			}
		}
		
		/// <summary>
		/// Same choice as getBoundaryComponent, but a chosen name equal to its veto gives null, so
		/// no error is counted for it.
		/// </summary>
		private String getBoundaryComponentForErrorsWithVetoes()
		{
			lock (getLock())
			{
				String reqString = null;
				
				if (fHeadNode != null)
				{
					if (!fInBackend)
					{
						reqString = fHeadNode.Equals(fVetoedFrontend)?null:fHeadNode;
					}
					else
					{
						reqString = fBackend.Equals(fVetoedBackend)?null:fBackend;
					}
				}
				else if (fBackend != null)
				{
					reqString = fBackend.Equals(fVetoedBackend)?null:fBackend;
				}
				return reqString;
			}
		}
		
		public override String[] getDefaultBackendData()
		{
			lock (getLock())
			{
				return fDefaultBackendData;
			}
		}
		
		public override BlameStackSnapshot getDefaultBackendSnapshot()
		{
			lock (getLock())
			{
				BlameStackSnapshot returnValue = BlameStackSnapshot.kEmptyBlameStackSnapshot;
                if (fHeadNode != null)
                {
                    returnValue = BlameStackSnapshot.getBlameStackSnapshot(fHeadNode);
				}
				return returnValue;
			}
		}
		
		public override String getHeadComponentName()
		{
			lock (getLock())
			{
				return fHeadNode;
			}
		}
		
		public override void  IBlameStack_addComponent(String component)
		{
			lock (getLock())
			{
				ensureBounds(component);
				push(component);
			}
		}
		
        public override void IBlameStack_addComponent(String component, IComponentParameterCallback callback)
		{
			lock (getLock())
			{
				ensureBounds(component);
				BlameStackFeatureStackEntry entry = push(component);
				entry.decorate(callback);
			}
		}
		
        public override void IBlameStack_addComponent(String component, String paramName, String paramValue)
		{
			lock (getLock())
			{
				ensureBounds(component);
				BlameStackFeatureStackEntry entry = push(component);
				entry.decorate(paramName, paramValue);
			}
		}
		
		/// <summary>
		/// Only the current backend gets a nonempty snapshot, and that snapshot blames the head.
		/// With head A and backend B, asking for B gives a snapshot of A, and asking for anything
		/// else gives the empty snapshot.
		/// </summary>
		public override BlameStackSnapshot IBlameStack_getSnapshot(String component)
		{
			lock (getLock())
			{
				BlameStackSnapshot retval = BlameStackSnapshot.kEmptyBlameStackSnapshot;
				if (component != null && fBackend != null && component.Equals(fBackend))
				{
					if (fHeadNode != null)
					{
						retval = BlameStackSnapshot.getBlameStackSnapshot(fHeadNode);
					}
				}
				
				return retval;
			}
		}
		
        /// <summary>
        /// A null component returns before pop. While components sit past the tail, each pop lowers
        /// the count. Popping the backend itself leaves the backend state, and the tail is marked
        /// unset only once the count reaches zero. With no components past the tail but a known
        /// backend, any pop marks the backend popped. A pop of the head also clears the front
        /// boundary.
        /// </summary>
        public override void IBlameStack_removeComponent(String component)
		{
			lock (getLock())
			{
				if (component == null)
				{
					return ;
				}
				
				if (fComponentsPastTail > 0)
				{
					fComponentsPastTail--;
					
					if (fInBackend && component.Equals(fBackend))
					{
						fInBackend = false;
						fHelper.signalBackendPopped(fBackend);
						if (fComponentsPastTail == 0)
						{
							fUnsetTail = true;
						}
					}
				}
				else if (fComponentsPastTail == 0 && fBackend != null)
				{
					fUnsetTail = true;
					fInBackend = false;
					fHelper.signalBackendPopped(fBackend);
				}
				
				if (component.Equals(fHeadNode))
				{
					// The helper receives the popped name before fHeadNode is cleared.
					fHelper.signalFrontendPopped(fHeadNode);
					fHeadNode = null;
				}
				pop();
			}
		}
		
        public override void IBlameStack_tearDown()
		{
            // Base teardown runs first, then initialize re-reads the boundaries from the helper.
            base.IBlameStack_tearDown();
			initialize();
		}
		
		/// <summary>
		/// With increment true, one incident is added. With false, the metric is only forced to
		/// exist. A head error also touches every propagation node. A node whose accumulator cannot
		/// be obtained is skipped. If the head accumulator itself is missing, the method returns
		/// false before propagation. A backend error is recorded with the backend snapshot, which
		/// blames the head.
		/// </summary>
		public bool incrementOrInstantiateBoundaryError(bool increment)
		{
			lock (getLock())
			{
				bool returnValue = false;
				String errorComponent = getBoundaryComponentForErrorsWithVetoes();
				if (errorComponent != null)
				{
					if (errorComponent.Equals(fHeadNode))
					{
						if (fHeadErrorAccumulator == null)
						{
							String metricName = fHeadNode + kErrorsMetricSuffix;
							fHeadErrorAccumulator = getAccumulator(metricName);
						}
						if (fHeadErrorAccumulator == null)
						{
							return returnValue;
						}
						if (increment)
						{
							fHeadErrorAccumulator.ILongIntervalCounterDataAccumulator_addSingleIncident();
						}
						else
						{
							fHeadErrorAccumulator.forceMetricToExist(IBlameStack_getSnapshot(fHeadNode));
						}
						IteratorGlue iterator = fPropagateErrorNodes.iterator();
						while (iterator.hasNext())
						{
							String componentToPropagate = (String) iterator.next();
							ILongIntervalCounterDataAccumulator propAccumulator = (ILongIntervalCounterDataAccumulator) fPropagatedErrorAccumulators.getValue(componentToPropagate);
							if (propAccumulator == null)
							{
								String metricName = componentToPropagate + kErrorsMetricSuffix;
								propAccumulator = getAccumulator(metricName);
							}
							if (propAccumulator == null)
							{
								continue;
							}
							if (increment)
							{
								propAccumulator.ILongIntervalCounterDataAccumulator_addSingleIncident();
							}
							else
							{
								propAccumulator.forceMetricToExist(IBlameStack_getSnapshot(componentToPropagate));
							}
						}
						returnValue = true;
					}
					else if (errorComponent.Equals(fBackend))
					{
						if (fTailErrorAccumulator == null)
						{
							String metricName = fBackend + ":Errors Per Interval";
							fTailErrorAccumulator = getAccumulator(metricName);
						}
						if (fTailErrorAccumulator == null)
						{
							return returnValue;
						}
						if (increment)
						{
							fTailErrorAccumulator.ILongIntervalCounterDataAccumulator_addSingleIncident(IBlameStack_getSnapshot(fBackend));
						}
						else
						{
							fTailErrorAccumulator.forceMetricToExist(IBlameStack_getSnapshot(fBackend));
						}
						returnValue = true;
					}
				}
				
				return returnValue;
			}
		}
		
		/// <summary>
		/// Every feature hears of the new end boundary before the helper does.
		/// </summary>
		private void informFeaturesOfBackend(String backendName)
		{
			for (int index = 0; index < featuresSize; ++index)
			{
				IBlameStackFeature feature = features[index];
				feature.setEndBoundary(backendName);
			}
			fHelper.signalNewBackend(backendName);
		}
		
		public override bool noteBoundaryError()
		{
			return incrementOrInstantiateBoundaryError(true);
		}
		
		/// <summary>
		/// Acts only on a nonempty stack that has no backend or whose backend was popped. It stores
		/// the replaced component and backend name at the IBlameStack_Fields indices.
		/// setEndBoundary then takes backendName, because one of those same conditions holds.
		/// </summary>
		public override void  setDefaultBackendComponent(String componentToReplace, String backendName)
		{
			lock (getLock())
			{
				if (!IBlameStack_isEmpty())
				{
					if (fBackend == null || fUnsetTail)
					{
						String defaultBackendComponentName = componentToReplace;
						fDefaultBackendData = new String[IBlameStack_Fields.kDefaultBackendDataArraySize];
						fDefaultBackendData[IBlameStack_Fields.kDefaultBackendComponentNameIndex] = defaultBackendComponentName;
						fDefaultBackendData[IBlameStack_Fields.kDefaultBackendNameIndex] = backendName;
						setEndBoundary(backendName);
						fUnsetTail = false;
					}
				}
			}
		}
		
		public void  unsetEndBoundary(String component)
		{
			if (fComponentsPastTail > 0)
			{
				fComponentsPastTail--;
				if (fInBackend && component.Equals(fBackend))
				{
					fInBackend = false;
					fHelper.signalBackendPopped(fBackend);
					return ;
				}
			}
			else if (fComponentsPastTail == 0 && fBackend != null)
			{
				fUnsetTail = true;
				fInBackend = false;
				fHelper.signalBackendPopped(fBackend);
			}
		}
		
		public void  unsetFrontBoundary(String component)
		{
			if (component.Equals(fHeadNode))
			{
				fHelper.signalFrontendPopped(fHeadNode);
				fHeadNode = null;
			}
		}
		
		/// <summary>
		/// Always marks the stack as in the backend. fBackend is replaced only if there is none, if
		/// the current one came from setDefaultBackendComponent, or if it was popped. Example:
		/// backend B still active, then setEndBoundary(C) keeps B as the backend.
		/// </summary>
		public override void  setEndBoundary(String component)
		{
			lock (getLock())
			{
				fInBackend = true;

				bool isUsingDefaultBackendData = ((fBackend != null) && (fDefaultBackendData != null) && fBackend.Equals(fDefaultBackendData[IBlameStack_Fields.kDefaultBackendNameIndex]));
				
				if (fBackend == null || isUsingDefaultBackendData || fUnsetTail)
				{
					fBackend = component;
					fTailNodeName = fBackend;
					informFeaturesOfBackend(fTailNodeName);
					fUnsetTail = false;
				}
			}
		}
		
		/// <summary>
		/// The replaced head is added to the propagation list, so later head errors also count
		/// against it.
		/// </summary>
		public override void  setFrontBoundary(String component)
		{
			lock (getLock())
			{
				if (fHeadNode != null)
				{
					fPropagateErrorNodes.add(fHeadNode);
				}
				fHeadNode = component;
				for (int index = 0; index < featuresSize; ++index)
				{
					IBlameStackFeature feature = features[index];
					feature.setFrontBoundary(component);
				}
				fHelper.signalNewFrontend(fHeadNode);
			}
		}
		
		/// <summary>
		/// When the kMetricPropagateError bit is set, the component is added once; otherwise it is
		/// removed. The flag is then passed to boundary-aware features only.
		/// </summary>
		public void setComponentMetricPropagateFlag(String component, int flag)
		{
			if ((flag & IBoundaryBlameStack_Fields.kMetricPropagateError) != 0)
			{
				if (!fPropagateErrorNodes.contains(component))
				{
					fPropagateErrorNodes.add(component);
				}
			}
			else
			{
				if (fPropagateErrorNodes.contains(component))
				{
                    fPropagateErrorNodes.remove(component);
				}
			}
			
			for (int index = 0; index < featuresSize; ++index)
			{
				IBlameStackFeature feature = features[index];
				if (feature is IBoundaryBlameStackFeature)
				{
					((IBoundaryBlameStackFeature) feature).setComponentMetricPropagateFlag(component, flag);
				}
			}
		}
		
		public override bool hasFrontBoundary()
		{
			lock (getLock())
			{
				return fHeadNode != null;
			}
		}
		
		public override String ToString()
		{
			return "[BoundaryBlameStack: head=" + fHeadNode + ", tail=" + fBackend + "]";
		}

        /// <summary>
        /// Only one backend can be vetoed at a time, and a later call replaces it. Removing the
        /// veto sets it to null, which no name equals.
        /// </summary>
        public void addVetoedBackendInErrors(String backend)
        {
            fVetoedBackend=backend;
        }

        public void addVetoedFrontendInErrors(String frontend)
        {
            fVetoedFrontend = frontend;
        }

        public void removeVetoedBackendInErrors()
        {
            fVetoedBackend=null;
        }

        public void removeVetoedFrontendInErrors()
        {
            fVetoedFrontend = null;
        }
    }
}

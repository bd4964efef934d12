/*
 * Tracks, for each thread, a blame stack of the components the thread is inside, built on demand
 * from a list of blame stack allocators. Callers push and pop components through ComponentTracer,
 * which finds the calling thread's stack through a thread-local holder; when a removal leaves the
 * stack empty, the holder is marked torn down. The next call that asks for creation then rebuilds
 * the thread's stack from the allocator list. The list stamps every add, remove and allocator
 * change with the clock, so each thread's holder can compare its own timestamp and reallocate
 * either all delegate stacks or only the changed ones. initializeBlame must run before threads ask
 * for stacks, since a holder keeps the default allocator it was created with.
 */
namespace com.melsabex.introscope.agent.blame
{
	using System;
	using com.melsabex.wilyassert;
	using com.melsabex.introscope.agent;
	using com.melsabex.introscope.agent.blamestackfeature;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.dotnetglue.java.lang;
	using SharedCrossProcessData = com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData;
	using ITransactionEnvironment = com.melsabex.introscope.agent.transactiontrace.ITransactionEnvironment;
	using CrossProcessCorrelationAdmin = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using BlameStackSnapshotPolicy = com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy;
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using MasterClock = com.melsabex.util.clock.MasterClock;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using IBoundaryBlameStackHelperProvider = com.melsabex.introscope.agent.trace.cas.IBoundaryBlameStackHelperProvider;

	/// <summary>
	/// Most public operations come in pairs: one overload looks up the calling thread's stack and
	/// passes it to an overload taking an explicit stack. Add-style overloads mostly look up with
	/// creation enabled, while removal and query overloads mostly only read an existing stack, so
	/// they accept a null stack and then do nothing or return false, null or an empty value.
	/// </summary>
	public sealed class ComponentTracer:IBlameStackFeatureAdministrator, IAllocatorChangeListener, com.melsabex.introscope.agent.transactiontrace.ITransactionEnvironment
	{
		/*instance fields*/
		private IAgent fAgent;
		/// <summary>
		/// Public constant with the value null, used as the "no component" marker.
		/// </summary>
		public const System.String kNoComponent = null;
		/// <summary>
		/// Per-thread slot holding a ComponentTracerThreadLocal; it is static, so all tracer
		/// instances share the same per-thread holder.
		/// </summary>
		private static readonly ThreadLocalGlue fStackReference = new ThreadLocalGlue();
		/// <summary>
		/// Per-thread flag, false on each thread until setInURLTracingContext is called there.
		/// </summary>
		private static readonly ThreadLocalGlue fURLContextIndicator = new URLContextIndicatorThreadLocal();
		/// <summary>
		/// Per-thread flag, false on each thread until setInEJBTracingContext is called there.
		/// </summary>
		private static readonly ThreadLocalGlue fEJBContextIndicator = new EJBContextIndicatorThreadLocal();
		/// <summary>
		/// Chosen by setUseBoundaryBlame and handed to each new per-thread holder; while it is
		/// still null, holders built from it yield NullBlameStack.
		/// </summary>
		private IBlameStackAllocator fDefaultBlameStackAllocator;
		/// <summary>
		/// Ensures the default backend feature factory is registered at most once, even if
		/// setUseBoundaryBlame(true) runs repeatedly.
		/// </summary>
		private bool fAddedDefaultFeatureFactory;
		private TimestampedAllocatorList fBlameStackAllocators;
		private BlameStackSnapshotPolicy fSnapshotPolicy;
		/// <summary>
		/// Stays false until initializeBlame runs, so registerBlameStackFeatureService and the
		/// default backend methods depend on that call order.
		/// </summary>
		private bool fUseBoundaryBlame;
		private ListGlue fFeatureChangeListeners;
		/// <summary>
		/// Static, so feature factories are shared by every ComponentTracer instance; it is guarded
		/// by locking the list itself.
		/// </summary>
		private static ListGlue featureFactories = new ArrayListGlue();
		private bool fAgentOldMode;
		private TracerSamplingHelper fSamplingHelper;
		
		/// <summary>
		/// Volatile so a provider set on one thread is seen by other threads without locking.
		/// </summary>
		private static volatile IBoundaryBlameStackHelperProvider defaultProvider = new NullBoundaryBlameStackHelperProvider();
		
		public ComponentTracer(IAgent agent, BlameStackSnapshotPolicy snapshotPolicy)
		{
			fAgent = agent;
			fBlameStackAllocators = new TimestampedAllocatorList();
			fSnapshotPolicy = snapshotPolicy;
			fFeatureChangeListeners = new ArrayListGlue(2);
			fSamplingHelper = new TracerSamplingHelper(agent);
			// Old mode is fixed at construction, from the agent's typed property when available or
			// otherwise from the indexed property "introscope.agent.configuration.old"; it decides
			// whether stacks are created implicitly and whether teardown clears the correlation
			// admin cache.
			if (fAgent is ACommonAgent)
			{
				fAgentOldMode = ((BooleanGlue) ((ACommonAgent) fAgent).fAgentBlameConfigurationOldProperty.getValue()).booleanValue();
			}
			else
			{
				fAgentOldMode = fAgent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.configuration.old", fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer());
			}
		}

		/*methods*/
		
		
		public void addBlameStackAllocator(IBlameStackAllocator allocator)
		{
			// Adding an allocator stamps the list with the current time, so each thread's holder
			// rebuilds its full compound stack the next time it is torn down and then asked to
			// create one.
			lock (this)
			{
				Assertion.melsabexAssert(false);
				fBlameStackAllocators.addBlameStackAllocator(allocator);
				// Subscribing lets later changes inside the allocator reach allocatorChanged,
				// which stamps only that allocator's element.
				allocator.addAllocatorChangeListener(this);
			}
		}
		
		public void removeBlameStackAllocator(IBlameStackAllocator allocator)
		{
			lock (this)
			{
				Assertion.melsabexAssert(false);
				// If the allocator is not in the list, the list timestamps stay unchanged and no
				// thread rebuilds.
				fBlameStackAllocators.removeBlameStackAllocator(allocator);
			}
		}

		public System.Boolean getHeadFilteringStatus()
		{
			return getHeadFilteringStatus(getCurrentThreadStack());
		}

		public System.Boolean getHeadFilteringStatus(IBlameStack stack)
		{
			if (stack == null)
				return false;
			return stack.getHeadFilteringStatus();
		}
		
		public System.Boolean shouldCurrentTraceBePropagated()
		{
			return shouldCurrentTraceBePropagated(getCurrentThreadStack());
		}

		public System.Boolean shouldCurrentTraceBePropagated(IBlameStack stack)
		{
			if (stack == null)
				return false;
			return stack.shouldCurrentTraceBePropagated();
		}
		
		/// <summary>
		/// Creates the thread's stack if needed, so the first component pushed on a thread starts
		/// its blame stack.
		/// </summary>
		public void addComponent(System.String component)
		{
			addComponent(getCurrentThreadStack(true), component);
		}

		public void addComponent(IBlameStack stack, System.String component)
		{
			stack.IBlameStack_addComponent(component);
		}
		
		public void addComponent(System.String component, System.String paramName, System.String paramValue)
		{
			addComponent(getCurrentThreadStack(true), component, paramName, paramValue);
		}

		public void addComponent(IBlameStack stack, System.String component, System.String paramName, System.String paramValue)
		{
			stack.IBlameStack_addComponent(component, paramName, paramValue);
		}
		
		public void addComponent(System.String component, IComponentParameterCallback callback)
		{
			addComponent(getCurrentThreadStack(true), component, callback);
		}


		public void addComponent(IBlameStack stack, System.String component, IComponentParameterCallback callback)
		{
			stack.IBlameStack_addComponent(component, callback);
		}
		
		public void addFeatureChangeListener(IFeatureChangeListener listener)
		{
			lock (fFeatureChangeListeners)
			{
				fFeatureChangeListeners.add(listener);
			}
		}
		
		public void addExtraParameter(System.String paramName, System.String paramValue)
		{
			addExtraParameter(getCurrentThreadStack(), paramName, paramValue);
		}

		/// <summary>
		/// A null value is replaced by an empty string before it reaches the stack, and a null
		/// stack makes the call a no-op.
		/// </summary>
		public void addExtraParameter(IBlameStack blameStack, System.String paramName, System.String paramValue)
		{
			if (blameStack != null)
			{
				if (paramValue == null)
					paramValue = "";
				blameStack.IBlameStack_addExtraParameter(paramName, paramValue);
			}
		}


		/// <summary>
		/// Both key and value must be non-null; otherwise a warning is logged and nothing is added.
		/// </summary>
		public void addCorrelationParameter(System.String key, System.String value)
		{
			if (key != null && value != null)
			{
				// if the key isn't already prefixed with "Cor", add it
				// (so if the user calls this, they don't have to add the prefix themselves,
				// but they can, and we won't double the prefix)
				if (!key.StartsWith("Cor"))
					key = "Cor" + key;
				addRootParameter(key, value);
			}
			else
			{
				fAgent.IAgent_getModuleFeedback().warn("Internal error: attempt to add correlation parameter with null key: operation will be ignored.");
			}
		}

		public void addRootParameter(System.String key, System.String value)
		{
			addRootParameter(getCurrentThreadStack(), key, value);
		}
		
		/// <summary>
		/// Root parameters attach to the bottom of a non-empty stack; on an empty stack the call is
		/// only logged at debug level.
		/// </summary>
		public void addRootParameter(IBlameStack stack, System.String key, System.String value)
		{
			if (stack != null)
			{
				if (!stack.IBlameStack_isEmpty())
				{
					stack.addRootParameter(key, value);
				}
				else
				{
					fAgent.IAgent_getModuleFeedback().debug("Internal error: attempt to add parameter when blame stack is empty: operation will be ignored.");
				}
			}
		}
		
		public void removeComponent(System.String component)
		{
			removeComponent(getCurrentThreadStack(), component);
		}


		/// <summary>
		/// Reads the stack without creating it; popping the last component tears the stack down so
		/// the next creating call builds a fresh one.
		/// </summary>
		public void removeComponent(IBlameStack stack, System.String component)
		{
			if (stack != null)
			{
				stack.IBlameStack_removeComponent(component);
				if (stack.IBlameStack_isEmpty())
				{
					// Teardown marks the thread holder as torn down, which is what makes the next
					// creating lookup rebuild the stack from the current allocators.
					internalTeardown(stack);
					if (fAgent.IAgent_getModuleFeedback().isTraceEnabled())
					{
						fAgent.IAgent_getModuleFeedback().trace("Remove component for component " + component + " on Thread " + ThreadGlue.currentThread().getName() + " invalidating cross process cache ");
					}
				}
				else 
				{
					if (fAgent.IAgent_getModuleFeedback().isTraceEnabled())
					{
						fAgent.IAgent_getModuleFeedback().trace("Remove component for component " + component + " on Thread " + ThreadGlue.currentThread().getName() + " Stack not empty " + stack.ToString());
					}
				}
			}
		}

		public void setBackend(System.String component)
		{
			setBackend(getCurrentThreadStack(true), component);
		}

		/// <summary>
		/// Unlike setFrontend, the lookup in the overload above creates the stack, so a backend can
		/// be recorded on a thread with no prior component.
		/// </summary>
		public void setBackend(IBlameStack stack, System.String component)
		{
			stack.setEndBoundary(component);
		}
		
		public void setFrontend(System.String component)
		{
			setFrontend(getCurrentThreadStack(), component);
		}

		public void setFrontend(IBlameStack stack, System.String component)
		{
			Assertion.melsabexAssert(false);
			if (stack != null)
			{
				stack.setFrontBoundary(component);
			}
		}
		
		public System.Boolean hasFrontend()
		{
			return hasFrontend(getCurrentThreadStack());
		}

		/// <summary>
		/// False both for a missing stack and for a stack without a front boundary.
		/// </summary>
		public System.Boolean hasFrontend(IBlameStack stack)
		{
			if (stack != null && stack.hasFrontBoundary())
			{
				return true;
			}
			return false;
		}

        public void frontBoundaryPopped(System.String component)
		{
			IBlameStack stack = getCurrentThreadStack();
			if (stack != null)
			{
				stack.frontBoundaryPopped(component);
			}
		}

        public void endBoundaryPopped(System.String component)
        {
			IBlameStack stack = getCurrentThreadStack();
			if (stack != null)
			{
				stack.endBoundaryPopped(component);
			}
        }
		
		public void setComponentMetricPropagateFlag(System.String component, System.Int32 flag)
		{
			setComponentMetricPropagateFlag(getCurrentThreadStack(), component, flag);
		}

		/// <summary>
		/// Only stacks implementing IBoundaryBlameStack take the flag; for any other stack type the
		/// call is silently ignored.
		/// </summary>
		public void setComponentMetricPropagateFlag(IBlameStack stack, System.String component, System.Int32 flag)
		{
			if (stack != null && stack is IBoundaryBlameStack)
			{
				((IBoundaryBlameStack) stack).setComponentMetricPropagateFlag(component, flag);
			}
		}
		
		/// <summary>
		/// Creates the stack if needed, like the plain addComponent overloads.
		/// </summary>
		public void addMapComponent(IStackType type, System.String component)
		{
			addMapComponent(getCurrentThreadStack(true), type, component);
		}

		public void addMapComponent(IBlameStack stack, IStackType type, System.String component)
		{
			stack.addMapComponent(type, component);
		}
		
		public void addMapComponent(IStackType type, System.String component, System.String paramName, System.String paramVal)
		{
			addMapComponent(getCurrentThreadStack(true), type, component, paramName, paramVal);
		}

		public void addMapComponent(IBlameStack stack, IStackType type, System.String component, System.String paramName, System.String paramVal)
		{
			stack.addMapComponent(type, component, paramName, paramVal);
		}
		
		public void addMapComponent(IStackType type, System.String component, HashMapGlue @params)
		{
			addMapComponent(getCurrentThreadStack(true), type, component, @params);
		}

		public void addMapComponent(IBlameStack stack, IStackType type, System.String component, HashMapGlue @params)
		{
			stack.addMapComponent(type, component, @params);
		}
		
		/// <summary>
		/// Only tears down a stack that already exists; with no stack on the thread nothing
		/// happens.
		/// </summary>
		public void teardown()
		{
			IBlameStack stack = getCurrentThreadStack(false);
			if (stack != null)
				internalTeardown(stack);
		}
		
		/// <summary>
		/// The lookup passes true, so removing a map component can itself create a stack on a
		/// thread that had none.
		/// </summary>
		public void removeMapComponent(IStackType type, System.String component)
		{
			removeMapComponent(getCurrentThreadStack(true), type, component);
		}

		public void removeMapComponent(IBlameStack stack, IStackType type, System.String component)
		{
			if (stack != null)
			{
				stack.removeMapComponent(type, component);
				checkEmptyStack(component, stack);
			}
		}

		public void removeMapComponent(IStackType type, System.String component, IComponentParameterCallback callback)
		{
			removeMapComponent(getCurrentThreadStack(true), type, component, callback);
		}

		public void removeMapComponent(IBlameStack stack, IStackType type, System.String component, IComponentParameterCallback callback)
		{
			// The callback variant applies only to stacks implementing IAppMapStack; other stacks
			// ignore it and are not checked for emptiness.
			if (stack != null && stack is IAppMapStack)
			{
				((IAppMapStack) stack).removeMapComponent(type, component, callback);
				checkEmptyStack(component, stack);
			}
		}
		
		/// <summary>
		/// Shared by both removeMapComponent variants so that an emptied stack is torn down exactly
		/// as in removeComponent.
		/// </summary>
		private void checkEmptyStack(System.String component, IBlameStack stack)
		{
			if (stack.IBlameStack_isEmpty())
			{
				//teardown stack if empty
				internalTeardown(stack);
			}
			else
			{
				if (fAgent.IAgent_getModuleFeedback().isTraceEnabled())
				{
					fAgent.IAgent_getModuleFeedback().trace("Remove Map component for component " + component + " on Thread " + ThreadGlue.currentThread().getName() + " Stack not empty " + stack.ToString());
				}
			}
		}
		
		/// <summary>
		/// Expects the calling thread to already have a holder, since the holder is read back and
		/// marked torn down after the stack itself.
		/// </summary>
		private void internalTeardown(IBlameStack stack)
		{
			stack.IBlameStack_tearDown();
			// The holder is not discarded; only its torn-down flag is set, so its allocator
			// timestamp and compound stack are reused on the next rebuild.
			ComponentTracerThreadLocal local = (ComponentTracerThreadLocal) fStackReference.getValue();
			local.teardownStacks();
			if (isAgentOldMode())
			{
				// in non-statistics mode, if the stack is torn down, our first tier correlation cache on the correlation admin will be invalid
				CrossProcessCorrelationAdmin.invalidateCrossProcessDataCache();
			}
			invalidateCrossProcessDataCache();
		}

		public BlameStackSnapshot getSnapshot(System.String component)
		{
			return getSnapshot(getCurrentThreadStack(), component);
		}

		/// <summary>
		/// A missing stack yields the shared empty snapshot instead of null, so callers need no
		/// null check.
		/// </summary>
		public BlameStackSnapshot getSnapshot(IBlameStack stack, System.String component)
		{
			if (stack != null)
			{
				return stack.IBlameStack_getSnapshot(component);
			}
			//null stack, return an empty snapshot
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}
		
		/// <summary>
		/// Static twin of getCrossProcessDataCache, for callers without a tracer instance; both
		/// read the same correlation admin cache.
		/// </summary>
		public static SharedCrossProcessData staticGetCrossProcessDataCache()
		{
			return CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
		}
		
		public SharedCrossProcessData getCrossProcessDataCache()
		{
			return CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
		}
		
		
		public void invalidateCrossProcessDataCache()
		{
			Assertion.melsabexAssert(false, "This method is deprecated and calling this method is a NOOP");
		}
		
		public IBlameStack getCurrentThreadStack()
		{
			return getCurrentThreadStack(false);
		}


		/// <summary>
		/// Builds the thread's holder on first use when creation is requested or the agent is not
		/// in old mode; in old mode without creation the result is null.
		/// </summary>
		public IBlameStack getCurrentThreadStack(System.Boolean createIfNecessary)
		{
			IBlameStack returnStack = null;
			ComponentTracerThreadLocal stackHolder = (ComponentTracerThreadLocal) fStackReference.getValue();
			if (stackHolder == null)
			{
				// Example: old mode with createIfNecessary false and no holder returns null; new
				// mode with the same arguments creates the holder and a stack.
				if (createIfNecessary || !isAgentOldMode())
				{
					stackHolder = new ComponentTracerThreadLocal(fDefaultBlameStackAllocator);
					fStackReference.setValue(stackHolder);
					//if we're not in old mode and we weren't passed createIfNecessary; then self-selfHealingMode
					if (!isAgentOldMode())
					{
						// Forcing creation here makes the first lookup on a thread in new mode
						// build a real stack even when the caller only wanted to read.
						createIfNecessary = true;
					}
				}
			}
			
			if (stackHolder != null)
			{
				// A stack is only rebuilt when the holder is torn down and creation is asked for;
				// otherwise the stack built last is returned as it is.
				returnStack = stackHolder.getThreadStack(fBlameStackAllocators, fSnapshotPolicy, createIfNecessary);
			}
			return returnStack;
		}

		
		/// <summary>
		/// Boundary blame is the default; a set "introscope.agent.blame.type" property selects it
		/// only when it equals "boundary" ignoring case, so "Boundary" keeps it and "basic" turns
		/// it off.
		/// </summary>
		public void initializeBlame()
		{
			IndexedProperties properties = fAgent.IAgent_getIndexedProperties();
			fUseBoundaryBlame = true;
			if (properties != null)
			{
				System.String blameType = properties.getProperty("introscope.agent.blame.type");
				if (blameType != null)
				{
					fUseBoundaryBlame = StringGlue.equalsIgnoreCase(blameType, "boundary");
				}
			}
			setUseBoundaryBlame(fUseBoundaryBlame);
		}
		
		/// <summary>
		/// Each call creates a new default allocator, registers it as a feature change listener and
		/// appends it to the allocator list; earlier ones are not removed.
		/// </summary>
		public void setUseBoundaryBlame(System.Boolean useBoundaryBlame)
		{
			if (useBoundaryBlame)
			{
				// hitch up blame backend reset code to feature list change
				BoundaryBlameStackAllocator boundaryBlameAllocator = new BoundaryBlameStackAllocator(this);
				fDefaultBlameStackAllocator = boundaryBlameAllocator;
				addFeatureChangeListener(boundaryBlameAllocator);
				boundaryBlameAllocator.addAllocatorChangeListener(this);
				if (!fAddedDefaultFeatureFactory)
				{
					// hitch up backend feature factory
					addFeatureFactory(new com.melsabex.introscope.agent.probe.net.DefaultBackendFeatureFactory());
                    fAddedDefaultFeatureFactory = true;
				}
			}
			else
			{
				BasicBlameStackAllocator basicBlameAllocator = new BasicBlameStackAllocator(this);
				fDefaultBlameStackAllocator = basicBlameAllocator;

				addFeatureChangeListener(basicBlameAllocator);
				basicBlameAllocator.addAllocatorChangeListener(this);
			}
            // The default allocator also sits in the allocator list, so it becomes one delegate of
            // the compound stack and is marked as its default delegate.
            fBlameStackAllocators.addBlameStackAllocator(fDefaultBlameStackAllocator);
		}

		/// <summary>
		/// Listeners are told only after the factory lock is released, and they are called while
		/// the listener lock is held.
		/// </summary>
		public void addFeatureFactory(IBlameStackFeatureFactory featureFactory)
		{
			lock (featureFactories)
			{
				featureFactories.add(featureFactory);
			}
			lock (fFeatureChangeListeners)
			{
				IteratorGlue listeners = fFeatureChangeListeners.iterator();
				while (listeners.hasNext())
				{
					IFeatureChangeListener listener = (IFeatureChangeListener) listeners.next();
					listener.featureListChanged(this);
				}
			}
		}

		public void removeFeatureFactory(IBlameStackFeatureFactory featureFactory)
		{
			lock (featureFactories)
			{
				featureFactories.remove(featureFactory);
			}
			lock (fFeatureChangeListeners)
			{
				IteratorGlue listeners = fFeatureChangeListeners.iterator();
				while (listeners.hasNext())
				{
					IFeatureChangeListener listener = (IFeatureChangeListener) listeners.next();
					listener.featureListChanged(this);
				}
			}
		}

		/// <summary>
		/// Returns a copy made under the lock, so callers can iterate it while factories are added
		/// or removed.
		/// </summary>
		public ListGlue getFeatureFactories()
		{
			lock (featureFactories)
			{
				return new ArrayListGlue(featureFactories);
			}
		}

		/// <summary>
		/// Only takes effect when boundary blame is off, so it has to be called after
		/// initializeBlame has set fUseBoundaryBlame.
		/// </summary>
		public void registerBlameStackFeatureService()
		{
			if (!fUseBoundaryBlame)
			{
				addBlameStackAllocator(new BlameStackFeatureBlameStackAllocator(this));
			}
		}

		/// <summary>implementation of ITransactionEnvironment  </summary>
		public System.Boolean noteBoundaryError()
		{
			// Returns false unless the agent is in old mode with boundary blame and the thread has
			// a stack.
			System.Boolean returnValue = false;

			if (isAgentOldMode() && fUseBoundaryBlame)
			{
				IBlameStack currentBlameStack = getCurrentThreadStack();
				if (currentBlameStack != null)
				{
					returnValue |= currentBlameStack.noteBoundaryError();
				}
			}
			return returnValue;
		}

		public System.String[] getDefaultBackendData()
		{
			// Returns null when boundary blame is off or the thread has no stack.
			if (fUseBoundaryBlame)
			{
				return getDefaultBackendData(getCurrentThreadStack());
			}
			return null;
		}
		
		public System.String[] getDefaultBackendData(IBlameStack bs)
		{
			System.String[] retVal = null;
			if (fUseBoundaryBlame && bs != null)
			{
				retVal = bs.getDefaultBackendData();
			}
			return retVal;
		}
		
		
		/// <summary>
		/// Replaces the default backend only on an existing stack and only under boundary blame;
		/// otherwise the call does nothing.
		/// </summary>
		public void setDefaultBackendComponent(System.String componentToReplace, System.String backendComponent)
		{
			if (fUseBoundaryBlame)
			{
				IBlameStack bs = getCurrentThreadStack();
				if (bs != null)
				{
					bs.setDefaultBackendComponent(componentToReplace, backendComponent);
				}
			}
		}
		
		public BlameStackSnapshot getDefaultBackendSnapshot()
		{
			if (fUseBoundaryBlame)
			{
				return getDefaultBackendSnapshot(getCurrentThreadStack());
			}
			return null;
		}
		
		public BlameStackSnapshot getDefaultBackendSnapshot(IBlameStack bs)
		{
			BlameStackSnapshot retVal = null;
			if (fUseBoundaryBlame && bs != null)
			{
				retVal = bs.getDefaultBackendSnapshot();
			}
			return retVal;
		}

		/// <summary>
		/// Forwarded so only this allocator's element gets a new timestamp, which lets thread
		/// holders replace just its delegate instead of rebuilding every stack.
		/// </summary>
		public void allocatorChanged(IBlameStackAllocator allocator)
		{
			fBlameStackAllocators.allocatorChanged(allocator);
		}
		
		/// <summary>
		/// Reads this thread's flag, which starts false through
		/// URLContextIndicatorThreadLocal.initialValue.
		/// </summary>
		public System.Boolean isURLTracingContext()
		{
			BooleanGlue b = (BooleanGlue) fURLContextIndicator.getValue();
			return b.booleanValue();
		}
		
		public void setInURLTracingContext()
		{
			fURLContextIndicator.setValue(BooleanGlue.kTrue);
		}
		
		public void clearInURLTracingContext()
		{
			fURLContextIndicator.setValue(BooleanGlue.kFalse);
		}
		
		/// <summary>
		/// Reads this thread's flag, which starts false through
		/// EJBContextIndicatorThreadLocal.initialValue.
		/// </summary>
		public System.Boolean isEJBTracingContext()
		{
			BooleanGlue b = (BooleanGlue) fEJBContextIndicator.getValue();
			return b.booleanValue();
		}
		
		public void setInEJBTracingContext()
		{
			fEJBContextIndicator.setValue(BooleanGlue.kTrue);
		}
		
		public void clearInEJBTracingContext()
		{
			fEJBContextIndicator.setValue(BooleanGlue.kFalse);
		}

		// For unit test only
		public System.Int32 debug_getBlameStackAllocatorCount()
		{
			return fBlameStackAllocators.size() + 1;
			// add 1 for the default
		}

		public IBlameStackAllocator debug_getDefaultBlameStackAllocator()
		{
			return fDefaultBlameStackAllocator;
		}
		
		// For unit test only
		internal IBlameStack debug_getCurrentThreadStack()
		{
			return getCurrentThreadStack(true);
		}

		// For unit test only
		public void debug_reinitialize()
		{
			// Dropping the holder makes the next lookup on this thread build a new holder from the
			// current default allocator.
			fStackReference.setValue(null);
		}
		
		public System.Boolean peekLastMapComponentWasMe(IStackType stackType, System.String component)
		{
			// The lookup passes true, so this query can create a stack on a thread that had none.
			return peekLastMapComponentWasMe(getCurrentThreadStack(true), stackType, component);
		}
		
		public System.Boolean peekLastMapComponentWasMe(IBlameStack stack, IStackType stackType, System.String component)
		{
			return stack != null && stack is IAppMapStack && ((IAppMapStack)stack).peekLastMapComponentWasMe(stackType, component);
		}
		
		public System.Boolean getSamplingSkipFlag(IBlameStack stack)
		{
			return fSamplingHelper.getSamplingSkipFlag(stack);
		}

		public System.Boolean checkSamplingCounter()
		{
			return fSamplingHelper.checkSamplingCounter();
		}
		
		public void setSamplingSkipFlag(IBlameStack stack, System.Boolean b)
		{
			fSamplingHelper.setSamplingSkipFlag(stack, b);
		}

		public System.Boolean setSamplingTracer(InvocationData data, System.Int32 tracerIndex)
		{
			return fSamplingHelper.setSamplingTracer(data, tracerIndex);
		}

		public void popMapComponent(IBlameStack stack, IStackType stackType, System.String component)
		{
			stack.popMapComponent(stackType, component);
		}

		public System.Boolean isAgentOldMode()
		{
			return fAgentOldMode;
		}

		/// <summary>
		/// Static and shared by all tracer instances; the initial value is a
		/// NullBoundaryBlameStackHelperProvider.
		/// </summary>
		public static void setDefaultBoundaryBlameStackHelperProvider(IBoundaryBlameStackHelperProvider defaultProvider)
		{
			ComponentTracer.defaultProvider = defaultProvider;
		}

		public static IBoundaryBlameStackHelperProvider getDefaultBoundaryBlameStackHelperProvider()
		{
			return defaultProvider;
		}

		/*nested types*/
		
		internal class URLContextIndicatorThreadLocal : ThreadLocalGlue
		{
			/// <summary>
			/// Each thread sees false until it sets its own value.
			/// </summary>
			protected override object initialValue()
			{
				return BooleanGlue.kFalse;
			}
			
			public URLContextIndicatorThreadLocal()
			{
			}
		}
		
		internal class EJBContextIndicatorThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return BooleanGlue.kFalse;
			}
			
			public EJBContextIndicatorThreadLocal()
			{
			}
		}
		
		/// <summary>
		/// Keeps the allocators with two timestamps: listSizeTimestamp changes on add or remove,
		/// and allocatorChangeTimestamp also changes when any single allocator reports a change.
		/// </summary>
		internal class TimestampedAllocatorList : IAllocatorChangeListener
		{
			
			/*instance fields*/
			internal System.Int64 listSizeTimestamp;
			internal System.Int64 allocatorChangeTimestamp;
			internal ListGlue allocators;
			
			/*methods*/
			
			internal TimestampedAllocatorList()
			{
				allocators = new ArrayListGlue();
				listSizeTimestamp = MasterClock.currentTimeMillis();
				allocatorChangeTimestamp = listSizeTimestamp;
			}
			
			internal void  addBlameStackAllocator(IBlameStackAllocator allocator)
			{
				lock (allocators)
				{
					// Both timestamps take the same value, so a holder older than it sees both a
					// size change and a general change and takes the full rebuild path.
					listSizeTimestamp = MasterClock.currentTimeMillis();
					allocatorChangeTimestamp = listSizeTimestamp;
					allocators.add(new AllocatorListElement(allocator, listSizeTimestamp));
				}
			}
			
			internal void  removeBlameStackAllocator(IBlameStackAllocator allocator)
			{
				lock (allocators)
				{
					IteratorGlue iterator = allocators.iterator();
					System.Boolean removed = false;
					while (!removed && iterator.hasNext())
					{
						AllocatorListElement element = (AllocatorListElement) iterator.next();
						// Removes only the first element whose allocator equals the argument, then
						// stops.
						if (element.allocator.Equals(allocator))
						{
							iterator.remove();
							removed = true;
						}
					}
					if (removed)
					{
						listSizeTimestamp = MasterClock.currentTimeMillis();
						allocatorChangeTimestamp = listSizeTimestamp;
					}
				}
			}
			
			public System.Boolean contains(IBlameStackAllocator allocator)
			{
				return find(allocator) != null;
			}
			
			/// <summary>
			/// Bumps only allocatorChangeTimestamp and the element's timestamp, so holders replace
			/// just this delegate; allocators not in the list are ignored.
			/// </summary>
			public void allocatorChanged(IBlameStackAllocator allocator)
			{
				lock (allocators)
				{
					AllocatorListElement element = find(allocator);
					if (element != null)
					{
						allocatorChangeTimestamp = MasterClock.currentTimeMillis();
						element.timestamp = allocatorChangeTimestamp;
					}
				}
			}
			
			/// <summary>
			/// Linear search by Equals returning the first match, or null when none matches.
			/// </summary>
			private AllocatorListElement find(IBlameStackAllocator allocator)
			{
				AllocatorListElement returnValue = null;
				for (System.Int32 i = 0; returnValue == null && i < allocators.size(); i++)
				{
					AllocatorListElement candidate = (AllocatorListElement) allocators.getValue(i);
					if (candidate.allocator.Equals(allocator))
					{
						returnValue = candidate;
					}
				}
				return returnValue;
			}
			
			internal System.Int32 size()
			{
				return allocators.size();
			}
			
			/// <summary>
			/// Indexes follow list order, which is also the order of the compound stack's
			/// delegates.
			/// </summary>
			internal IBlameStack allocateStackAt(System.Int32 index, BlameStackSnapshotPolicy policy)
			{
				Assertion.melsabexAssert(false);
				//note that this function should not be called
				
				AllocatorListElement element = (AllocatorListElement) allocators.getValue(index);
				IBlameStack allocatedStack = element.allocator.allocateBlameStack(policy);
				return allocatedStack;
			}

			public AllocatorListElement getElementAt(System.Int32 i)
			{
				return (AllocatorListElement) allocators.getValue(i);
			}
		}
		
		/// <summary>
		/// Per-thread record of the stack handed out: the default and compound stacks, the time
		/// they were built, and whether a rebuild is due.
		/// </summary>
		sealed class ComponentTracerThreadLocal
		{
			private IBlameStackAllocator defaultAllocator;
			private IBlameStack defaultStack;
			private CompoundBlameStack compoundStack;
			private IBlameStack currentThreadStack;
			/// <summary>
			/// Starts at -1 so the first update finds every list timestamp newer and does a full
			/// rebuild.
			/// </summary>
			private System.Int64 timestamp;
			private System.Boolean hasCompoundDelegates;
			private System.Boolean hasTorndown;
			
			internal ComponentTracerThreadLocal(IBlameStackAllocator defaultAllocator)
			{
				this.defaultAllocator = defaultAllocator;
				timestamp = - 1;
				currentThreadStack = null;
				// Starts true so the first creating lookup on a thread builds the stack.
				hasTorndown = true;
			}
			
			public void teardownStacks()
			{
				hasTorndown = true;
			}
			
			internal void setDefaultAllocator(IBlameStackAllocator defaultAllocator)
			{
				this.defaultAllocator = defaultAllocator;
			}
			
			/// <summary>
			/// Returns false only when no default allocator is set, which makes the caller fall
			/// back to NullBlameStack.
			/// </summary>
			private System.Boolean update(TimestampedAllocatorList timestampedAllocatorList, BlameStackSnapshotPolicy policy)
			{
				System.Boolean isUpdatePossible = false;
				if (defaultAllocator != null)
				{
					isUpdatePossible = true;
					System.Boolean stackWasReplaced = false;

					if (hasAnyAllocatorChanged(timestampedAllocatorList))
					{
						// Example: holder timestamp 1000, listSizeTimestamp 900 and
						// allocatorChangeTimestamp 1200 skip this branch and only reallocate the
						// elements stamped after 1000.
						if (hasAllocatorListSizeChanged(timestampedAllocatorList))
						{
							updateFullBlameStack(timestampedAllocatorList, policy);
							stackWasReplaced = true;
						}
						else
						{
							System.Int32 numAllocators = timestampedAllocatorList.size();
							for (System.Int32 i = 0; i < numAllocators; i++)
							{
								AllocatorListElement candidate = timestampedAllocatorList.getElementAt(i);
								// The partial path needs compoundStack, which the full rebuild has
								// already created because a holder's first update always comes
								// through that path.
								if (timestamp < candidate.timestamp)
								{
									IBlameStack newlyAllocatedStack = timestampedAllocatorList.allocateStackAt(i, policy);
									updateDelegateStackAt(i, newlyAllocatedStack);
									if (candidate.allocator.Equals(defaultAllocator))
									{
										//note not using a CompareAndSwap.  This function gets
										//called only from the nativeBlameStackAllocator,
										//which already manages synchronization and throttling.
										//The odds of this function getting called when defaultStack
										//is in mid-replacement starts and ends are so remote
										//as to be almost unthinkable that if it did happen
										//we would see a crash rather than performance problems.
										defaultStack = newlyAllocatedStack;
										compoundStack.setDefaultDelegate(defaultStack);
									}
									stackWasReplaced = true;
								}
							}
						}
					}
					// Stamping with the current time makes every change seen so far count as
					// handled, so the next update only reacts to later changes.
					if (stackWasReplaced)
					{
						//if we replaced stacks, update timestamp to representation
						//the current time
						timestamp = MasterClock.currentTimeMillis();
					}
				}
				return isUpdatePossible;
			}
			
			private void updateDelegateStackAt(System.Int32 i, IBlameStack newlyAllocatedStack)
			{
				compoundStack.setDelegateAt(i, newlyAllocatedStack);
			}
			
			private System.Boolean hasAllocatorListSizeChanged(TimestampedAllocatorList timestampedAllocatorList)
			{
				return timestamp < timestampedAllocatorList.listSizeTimestamp;
			}
			
			private System.Boolean hasAnyAllocatorChanged(TimestampedAllocatorList timestampedAllocatorList)
			{
				return timestamp < timestampedAllocatorList.allocatorChangeTimestamp;
			}
			
			/// <summary>
			/// Reuses the compound stack object and clears its delegates, then adds one delegate
			/// per allocator in list order.
			/// </summary>
			private System.Boolean updateFullBlameStack(TimestampedAllocatorList timestampedAllocatorList, BlameStackSnapshotPolicy policy)
			{
				System.Boolean isUpdateSuccessful = false;
				hasCompoundDelegates = false;
				if (defaultAllocator != null)
				{
					isUpdateSuccessful = true;
					// Taking listSizeTimestamp here matters only when nothing was allocated;
					// update then stamps the current time after any rebuild.
					timestamp = timestampedAllocatorList.listSizeTimestamp;
					if (compoundStack == null)
					{
						compoundStack = new CompoundBlameStack();
					}
					else
					{
						compoundStack.clearDelegates();
					}
					
					for (System.Int32 i = 0; i < timestampedAllocatorList.size(); i++)
					{
						IBlameStack newlyAllocatedStack = timestampedAllocatorList.allocateStackAt(i, policy);
						compoundStack.addDelegate(newlyAllocatedStack);
						AllocatorListElement candidate = timestampedAllocatorList.getElementAt(i);
						if (candidate.allocator.Equals(defaultAllocator))
						{
							//note not using a CompareAndSwap.  This function gets
							//called only from the nativeBlameStackAllocator,
							//which already manages synchronization and throttling.
							//The odds of this function getting called when defaultStack
							//is in mid-replacement starts and ends are so remote
							//as to be almost unthinkable that if it did happen
							//we would see a crash rather than performance problems.
							defaultStack = newlyAllocatedStack;
							compoundStack.setDefaultDelegate(defaultStack);
						}
						// Set for each allocator, so any non-empty list makes the thread use the
						// compound stack even with a single allocator; an empty list leaves the
						// thread with defaultStack.
						hasCompoundDelegates = true;
					}
				}
				return isUpdateSuccessful;
			}
			
			/// <summary>
			/// A stack that is not torn down is returned unchanged, so allocator changes reach a
			/// thread only at its next rebuild after a teardown.
			/// </summary>
			internal IBlameStack getThreadStack(TimestampedAllocatorList timestampedAllocatorList, BlameStackSnapshotPolicy policy, System.Boolean createIfNecessary)
			{
				//if we've been torn down or if we don't exist
				if (hasTorndown & createIfNecessary)
				{
					if (update(timestampedAllocatorList, policy))
					{
						if (!hasCompoundDelegates)
						{
							currentThreadStack = defaultStack;
						}
						else
						{
							currentThreadStack = compoundStack;
						}
					}
					else
					{
						// With no default allocator the thread gets the shared null stack, which
						// also becomes defaultStack.
						currentThreadStack = NullBlameStack.getInstance();
						hasCompoundDelegates = false;
						defaultStack = currentThreadStack;
					}
					//the function call above would have used the torn down blame stack
					//so we are not in hasTorndown state any more
					hasTorndown = false;
				}
				return currentThreadStack;
			}
		}
		
		/// <summary>
		/// Pairs an allocator with the time it was added or last reported a change, compared
		/// against each holder's timestamp.
		/// </summary>
		public class AllocatorListElement
		{
			/* a timestamp indicating the last time the allocator has changed (added, removed or data change)*/
			
			internal IBlameStackAllocator allocator;
			
			internal System.Int64 timestamp;
			/*methods*/
			internal AllocatorListElement(IBlameStackAllocator allocator, System.Int64 timestamp)
			{
				this.allocator = allocator;
				setTimestamp(timestamp);
			}
			
			internal void  setTimestamp(System.Int64 timestamp)
			{
				this.timestamp = timestamp;
			}
		}
	}
}

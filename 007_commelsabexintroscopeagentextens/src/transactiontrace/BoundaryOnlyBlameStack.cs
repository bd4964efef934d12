namespace com.melsabex.introscope.agent.extensions.transactiontrace
{
	using System;
	using System.Text;
	using com.melsabex.introscope.agent.blame;
	using com.melsabex.introscope.agent.transactiontrace;
	using com.melsabex.introscope.spec.server.transactiontrace;
	using com.melsabex.introscope.stat.blame;
	using com.melsabex.util.feedback;
	using com.melsabex.util.text;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
		
	/// <summary>*
	/// A simple blame stack data structure that has no pointers back into
	/// the Client Request Monitoring component tracer.
	/// </summary>
	public partial class BoundaryOnlyBlameStack : IBlameStack
	{
		private const string kDependencyArrayMaxSizeProperty = "com.melsabex.soa.dependencyarray.maxsize";
		private const int kDefaultDependencyArrayMaxSize = 1000;
		/// <summary>
		/// Shared marker used by the map-component methods. Calls made with any other stack type
		/// are ignored.
		/// </summary>
		public static readonly IStackType kStackType;

		private ITransactionTraceListener fListener;
		private StackLinkedList fComponentStack;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private int fBundledTraceClampSize;
		private long fCacheFlushFrequency; // in milliseconds
		private bool fTouchedBackend;
		private bool fFoundUniqueCrossProcessEdge;
		private bool fFoundUniqueDependency;

		private ArrayListGlue fDependencyArray;
		/// <summary>
		/// Volatile because the configuration property can change it from another thread while
		/// traces are running.
		/// </summary>
		private static volatile int sDependencyArrayMaxSize = kDefaultDependencyArrayMaxSize;


		private static IAgent agent = null;
		/// <summary>
		/// These three values are per thread. The flush time and both seen-sets belong to the
		/// calling thread, so each thread reports a given edge once per flush period.
		/// </summary>
		private static ThreadLocalGlue fTimeOfLastCacheFlush;
		private static ThreadLocalGlue fCrossProcessEdgeMap;
		private static ThreadLocalGlue fNoticedDependenciesMap;


		//These methods have been added to support debugging
		private void addToDependencyArray(BoundaryOnlyTransactionData dependencyData)
		{
			if (fFeedback.isTraceEnabled())
			{
				fFeedback.trace("[" + ThreadGlue.currentThread() + "] addToDependencyArray: dependencyData=" + getStringRepresentation(dependencyData));
			}
			// The cap is checked before the add, so the array can hold one entry more than the
			// configured maximum before it is cleared. A maximum of 0 or below turns the cap off.
			if (sDependencyArrayMaxSize > 0 && fDependencyArray.size() > sDependencyArrayMaxSize)
			{
				//Dump the array before clearing it
				if (fFeedback.isTraceEnabled())
				{
					dumpDependencyArray();
				}
				// Clearing drops every pending edge, so after an overflow only edges noticed later
				// reach the final report.
				clearDependencyArray();
			}
			fDependencyArray.add(dependencyData);
		}

		/// <summary>
		/// Convenience method for clearing out the array holding dependency objects. This
		/// is done to prevent runaway dependency arrays.
		/// </summary>
		private void clearDependencyArray()
		{
			if (!fDependencyArray.isEmpty())
			{
				if (fFeedback.isTraceEnabled())
				{
					fFeedback.trace("[" + ThreadGlue.currentThread() + "] clearDependencyArray");
				}
				fDependencyArray.clear();
			}
		}

		private void dumpDependencyArray()
		{
			string prefix = "[" + ThreadGlue.currentThread() + "] ";
			fFeedback.info(prefix + "dumpDependencyArray, sDependencyArrayMaxSize=" + sDependencyArrayMaxSize);
			fFeedback.info(prefix + "this: " + this);

			fFeedback.info(prefix + "fDependencyArray[" + fDependencyArray.size() + "]: ");
			for (int i = 0; i < fDependencyArray.size(); i++)
			{
				fFeedback.info(prefix + "[" + i + "] " + getStringRepresentation((BoundaryOnlyTransactionData) fDependencyArray.getValue(i)));
			}

			fFeedback.info(prefix + "fTimeOfLastCacheFlush: " + fTimeOfLastCacheFlush.getValue());
			// Reads the calling thread's sets, which may not be the thread that filled this
			// instance.
			object[] dependencies = ((HashSetGlue) fCrossProcessEdgeMap.getValue()).toArray();
			fFeedback.info(prefix + "fCrossProcessEdgeMap[" + dependencies.Length + "]: ");
			for (int i = 0; i < dependencies.Length; i++)
			{
				fFeedback.info(prefix + "[" + i + "] " + dependencies[i]);
			}

			dependencies = ((HashSetGlue) fNoticedDependenciesMap.getValue()).toArray();
			fFeedback.info(prefix + "fNoticedDependenciesMap[" + dependencies.Length + "]: ");
			for (int i = 0; i < dependencies.Length; i++)
			{
				fFeedback.info(prefix + "[" + i + "] " + dependencies[i]);
			}
		}

		/// <param name="feedback"> a channel to use to send compositional feedback </param>
		/// <param name="localizer"> object to localize feedback to users </param>
		/// <param name="listener"> utility for listening to the creation of dependency bundles </param>
		public BoundaryOnlyBlameStack(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ITransactionTraceListener listener, IntegerGlue bundledTraceClampSize, LongGlue cacheFlushFrequency)
		{
			fComponentStack = new StackLinkedList();
			fListener = listener;
			fFeedback = new com.melsabex.util.feedback.DelegatingFeedbackChannel(feedback, new Module("SOA"));
			fLocalizer = localizer;
			fBundledTraceClampSize = bundledTraceClampSize.intValue();
			fCacheFlushFrequency = cacheFlushFrequency.longValue();
			fDependencyArray = new ArrayListGlue();
			// Flushing here means a long-lived thread picks up a fresh cache when a new stack is
			// built. A failure during construction is ignored so that building the stack never
			// throws.
			try
			{
				flushCacheIfNeccessary();
			}
			catch (Exception)
			{
			}
		}

		public virtual void setEndBoundary(string component)
		{
			// not needed for this extension
		}

		public virtual void setFrontBoundary(string component)
		{
			// not needed for this extension
		}

		public virtual void endBoundaryPopped(string component)
		{
			// not needed for this extension
		}

		public virtual void frontBoundaryPopped(string component)
		{
			// not needed for this extension
		}

		public virtual void IBlameStack_addComponent(string component)
		{
		}

		public virtual void IBlameStack_addComponent(string component, string paramName, string paramValue)
		{
		}

		public virtual void IBlameStack_addComponent(string component, IComponentParameterCallback callback)
		{
		}

	/// <summary>
	/// Adds a parameter to the parameter list for the current element on the stack.
	/// </summary>
	/// <param name="paramName">
	///            the parameter name </param>
	/// <param name="paramValue">
	///            the parameter value </param>
		public virtual void IBlameStack_addExtraParameter(string paramName, string paramValue)
		{
			TransactionStackElement head = this.peek();
			if (head != null)
			{
				head.addCallbackParams(paramName, paramValue);
			}
		}

		public virtual void addRootParameter(string key, string value_Renamed)
		{
			if (fComponentStack != null)
			{
				TransactionStackElement head = fComponentStack.getHead();
				if (head != null)
				{
					head.addCallbackParams(key, value_Renamed);
				}
			}
		}

		/// <summary>
		/// Fills the map from the callback. Interrupt and abort are rethrown so that a thread being
		/// stopped still ends. Any other failure is only logged, and the map keeps whatever was
		/// added before the failure.
		/// </summary>
		private void addCallbackParameters(IComponentParameterCallback callback, HashMapGlue map)
		{
			try
			{
				// Prior to executing any callback, we want to make sure to
				// unwrap any
				// PreformedCallbacks (all callback objects, really)
				if ((object) callback != null)
				{
					callback.IComponentParameterCallback_addParameters((MapGlue) map);
				}
			}
			catch (System.Threading.ThreadInterruptedException interruptedX)
			{
				// don't swallow this--we're trying to end!
				throw interruptedX;
			}
			catch (System.Threading.ThreadAbortException abortException)
			{
				// don't swallow this--we're trying to end!
				throw abortException;
			}
			catch (Exception t)
			{
				// This can occur if an agent adds a callback and then the class
				// that contains
				// the methods to access the parameters gets unloaded. Perfect
				// example: I add a JSP
				// callback and then go and remove the JSP stuff.
				// No problemo.
				try
				{
					fFeedback.verbose(AgentShim.getAgent().IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Transaction_Trace_Error_Accessing_Parameters"));
					fFeedback.verbose(t);
				}
				catch (System.Threading.ThreadInterruptedException interruptedX)
				{
					// don't swallow this--we're trying to end!
					throw interruptedX;
				}
				catch (System.Threading.ThreadAbortException abortException)
				{
					// don't swallow this--we're trying to end!
					throw abortException;
				}
				catch (Exception)
				{
					// swallow whatever else
				}
			}
		}

		/// <summary>
		/// Calculates a unique key for a (parent, child) component pair in the agent.
		/// Only if this key has not been seen previously for this agent run(from
		/// flushcache), reports the cross process edge there by modifying the
		/// propagation flag in the sharedCrossProcessAttributes
		/// </summary>
		/// <param name="component">
		///            a component being entered </param>
		private void evaluateCrossProcessUniqueness(string component)
		{
			string edgeMapKey = null;
			var dataCache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
			if (dataCache != null)
			{
				string uniquePrefix = dataCache.getIncomingCalledByNodeId();
				if (uniquePrefix != null)
				{
					edgeMapKey = uniquePrefix + component;
					var edgeMap = (HashSetGlue) fCrossProcessEdgeMap.getValue();
					// The add returns false for a key already in this thread's set, so only the
					// first sighting since the last flush sets the propagation flag.
					if (edgeMap.add(edgeMapKey))
					{
						dataCache.setDependencyPropagationFlag(1);
						fFoundUniqueCrossProcessEdge = true;
						if(fFeedback.isDebugEnabled())
							fFeedback.debug("BoundaryOnlyBlameStack: evalXProcessUniqueness passd " + edgeMapKey);
					}
				}
			}
		}

		/// <summary>
		/// Records a component as a noticed dependency. If it has not been noticed
		/// before, sets the dependency propagation flag and returns true.
		/// </summary>
		/// <param name="component">
		///            a component being entered </param>
		private bool evaluateDependencyUniqueness(string component)
		{
			var dataCache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
			if (dataCache != null)
			{
				HashSetGlue dependencyMap = (HashSetGlue) fNoticedDependenciesMap.getValue();
				if (dependencyMap.add(component))
				{
					dataCache.setDependencyPropagationFlag(1);
					fFoundUniqueDependency = true;
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("BoundaryOnlyBlameStack: evalDependencyUniqueness passd " + component);
					}
					return true;
				}
				if (fFeedback.isDebugEnabled())
				{
					fFeedback.debug("BoundaryOnlyBlameStack: evalDependencyUniqueness failed " + component);
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Calculates a unique id for logical edge comprising of
		/// a NodeId + FrontEndOperation(for instance jms:queue://swarm.jmsOutQueue) key edge and sees if
		/// it has been to the cache
		/// If not it returns true else false
		/// </summary>
		/// <param name="logicalEdge"></param>
		private bool evaluateLogicalEdgeUniqueness(string logicalEdge)
		{
			// Logical edges share a set with cross-process edges, so equal strings from either
			// source count as the same edge.
			HashSetGlue logicalEdgeMap = (HashSetGlue) fCrossProcessEdgeMap.getValue();
			if (logicalEdgeMap.add(logicalEdge))
			{
				if(fFeedback.isDebugEnabled())
					fFeedback.debug("BoundaryOnlyBlameStack: evalLogicalEdgeUniqueness passd " + logicalEdge);
				return true;
			}
			else
			{
				if(fFeedback.isDebugEnabled())
					fFeedback.debug("BoundaryOnlyBlameStack: evalLogicalEdgeUniqueness failed " + logicalEdge);
				return false;
			}
		}
		/// <summary>
		/// Resets this thread's seen-sets once more than fCacheFlushFrequency milliseconds have
		/// passed. For example, with a frequency of 60000, a last flush at 1000 and a current time
		/// of 61001, the difference of 60000 is not greater, so no flush happens. At 61002 the sets
		/// are cleared. A frequency of 0 or below flushes on every call once the clock has moved.
		/// </summary>
		private void flushCacheIfNeccessary()
		{
			LongGlue previousTime = (LongGlue)fTimeOfLastCacheFlush.getValue();
			long currentTime = SystemGlue.currentTimeMillis();
			if (currentTime - previousTime.longValue() > fCacheFlushFrequency)
			{
				fCrossProcessEdgeMap.setValue(new HashSetGlue());
				fNoticedDependenciesMap.setValue(new HashSetGlue());
				fTimeOfLastCacheFlush.setValue(new LongGlue(currentTime));
				if(fFeedback.isDebugEnabled())
					fFeedback.debug("Flushing the cache since " + fCacheFlushFrequency + " millisecs have passed after last cache flush ");
			}
		}

		/// <summary>
		/// Adds a new component to the component stack.
		/// </summary>
		/// <param name="component">
		///            the component
		/// @created May 9, 2002 </param>
		private bool handleAdd(string component, IComponentParameterCallback callback, string outgoingNode)
		{
			// The old tail has to be read before the push, because after the push peek returns the
			// new element.
			TransactionStackElement oldHead = this.peek();
			TransactionStackElement newHead = new TransactionStackElement(this, this, component, callback);
			newHead.getParameters().put(KIntroscopeExtensionConstants.kOutgoingNode, outgoingNode);
			this.push(newHead);
			// Runs after the push, so it inspects the element just added.
			doLogicalEdgeProcessing();
			if (oldHead == null)
			{
				//No component on the stack, this is the root component. Evaluate for uniqun process edge or unique dependency.
				evaluateCrossProcessUniqueness(component);
				evaluateDependencyUniqueness(component);
			}
			else
			{
				//Mark the dependency for the parent component
				BoundaryOnlyTransactionData oldHeadPreviousData = peek().markDependency(false);
				oldHead.addSubElement(oldHeadPreviousData);
				// True clears the old head's children, so each child is reported with only one
				// parent edge.
				BoundaryOnlyTransactionData oldHeadCurrentData = oldHead.markDependency(true);
				// A component calling itself is not reported. The key compared is the resource
				// only, not the parameters.
				if (oldHeadCurrentData.getResource().Equals(oldHeadPreviousData.getResource()))
				{
					if(fFeedback.isDebugEnabled())
						fFeedback.debug("BoundaryOnlyBlameStack: found chained implementation " +
						" where a component/node calls iteself." +
						"Not reporting this edge for component " + oldHeadCurrentData.getResource());
				}
				else
				{
					// The key is the parent joined with its first child, in lower case, so a
					// repeated parent and child pair is queued only once per flush period.
					if (evaluateDependencyUniqueness(getStringRepresentation(oldHeadCurrentData)))
					{
						fTouchedBackend = true;
						addToDependencyArray(oldHeadCurrentData);
					}
				}
			}
			return true;
		}

		private void doLogicalEdgeProcessing()
		{
			string logicalEdge = null;
			// False leaves the sub-elements in place, because the new head's data is read again
			// later in handleAdd.
			BoundaryOnlyTransactionData priorElementData = peek().markDependency(false);
			string callerName = priorElementData.getParameterValue("LogicalCaller");
			string callerNodeType = priorElementData.getParameterValue("LogicalCallerNodeType");
			// Elements with no LogicalCaller parameter have no logical edge.
			if (callerName == null)
			{
				return;
			}
			logicalEdge = callerName + priorElementData.getResource();
			// A logical edge is reported straight away as its own one-element bundle rather than
			// waiting for the end of the trace.
			if (evaluateLogicalEdgeUniqueness(logicalEdge))
			{
				MapGlue newLexicalParameters = priorElementData.getParameters();
				newLexicalParameters.put("CallerName", callerName);
				newLexicalParameters.put("CallerNodeType", callerNodeType);
				if(fFeedback.isDebugEnabled())
					fFeedback.debug("BoundaryOnlyBlameStack: reporting logical edge " + priorElementData.getResource());
                reportTransactions(new BoundaryOnlyTransactionData[] { priorElementData });
			}
		}

		public virtual void IBlameStack_removeComponent(string component)
		{
		}

		public virtual void handleRemove(string component)
		{
			//This shuold never happen
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			if (!fComponentStack.isEmpty())
			{
				TransactionStackElement tse = pop();
				//This shouldn't happen unless we have a bug in our interceptors
				com.melsabex.wilyassert.Assertion.melsabexAssert(false);

				// Checked after the pop, so true means the element just removed was the root.
				bool lastInTrace = fComponentStack.isEmpty();
				BoundaryOnlyTransactionData txnData = tse.finish(lastInTrace);

				if (txnData != null)
				{
					if (lastInTrace)
					{
						// When no backend was touched, the root is reported alone, and only if the
						// propagation flag is set.
						if (!fTouchedBackend)
						{
							// unusual case if only one node edge: FE <-> BE
							// handle error case: just add the correlation ID to FE
							// <-> BE
							includeCorParams(txnData.getParameters());
							addHeadNodeToReportingQueue(txnData);
					    }
						else
						{
							if (fFoundUniqueCrossProcessEdge)
							{
								includeCorParams(txnData.getParameters());
								// The root is added to the dependency array only when a unique
								// cross-process edge was found and the root is itself new.
								if (evaluateDependencyUniqueness(getStringRepresentation(txnData)))
								{
									addToDependencyArray(txnData);
								}
								if(fFeedback.isDebugEnabled())
									fFeedback.debug("BoundaryOnlyBlameStack: adding correlation parameters to the first noticed edge " + getStringRepresentation(txnData));
							}
							addDependencyEdgesToReportingQueue(fDependencyArray);
						}
					}
					else
					{
                        // add out going node id
                        TransactionStackElement parentTransactionStackElement = fComponentStack.getTail();
                        if (parentTransactionStackElement != null) {
                            string outgoingNode = (string)parentTransactionStackElement.getParameters().getValue(KIntroscopeExtensionConstants.kOutgoingNode);
                            var attrs = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
                            attrs.setOutgoingCallerNodeId(outgoingNode);
                        }
					}
				}
			}
		}

		/// <summary>
		/// Collates the transactions data and invokes the listener.
		/// </summary>
		/// <param name="data">
		///            the (optional) trace data to report </param>
		private void reportTransactions(BoundaryOnlyTransactionData[] data)
		{
			if (fFeedback.isDebugEnabled() && data != null)
			{
				for (int i = 0; i < data.Length; i++)
				{
					fFeedback.debug("BoundaryOnlyBlameStack: reporting edge " + getStringRepresentation(data[i]));
				}
			}

			HashMapGlue bundleParams = new HashMapGlue();
			bundleParams.put("Trace Type", "BundledTrace");
			var bundle = new BoundaryOnlyTransactionData(data, bundleParams);

			if (fFeedback.isTraceEnabled())
			{
				fFeedback.trace(debug_formatBlameStacks(bundle));
			}

			fListener.ITransactionTraceListener_reportTransaction(bundle);
		}

        /// <summary>
        /// Only the first child of each node is followed, so the output shows one path per bundled
        /// stack.
        /// </summary>
        private string debug_formatBlameStacks(com.melsabex.introscope.spec.server.beans.event_Renamed.IEventDataNode root)
        {
            string str =  "Start of Transaction Bundle: \n";
            int nCount = root.getSubNodeCount();
            for (int i = 0; i < nCount; i++)
            {
                str = str + "Blame Stack " + (i+1) + ": ";
                com.melsabex.introscope.spec.server.beans.event_Renamed.IEventDataNode tmpNode = root.getSubNode(i);
                    str = str + debug_formatBlamStackNode(tmpNode);
                    while (tmpNode.getSubNodeCount() >= 1)
                    {
                        tmpNode = tmpNode.getSubNode(0);
                        str = str + debug_formatBlamStackNode(tmpNode);
                    }
                str = str + "End Blame Stack " + (i+1) + "\n";
            }
            str += "End of Transaction Bundle";
            return str;
        }

        private string debug_formatBlamStackNode(com.melsabex.introscope.spec.server.beans.event_Renamed.IEventDataNode node){
            string debugString = node.getResource();
            string debugNode = "[" + debugString + "]\n";
            com.melsabex.dotnetglue.java.util.MapGlue paramMap = node.getParameters();
            object[] tmpArray = paramMap.entrySet().toArray();
            for (int j = 0; j < tmpArray.Length; j++)
            {
                com.melsabex.dotnetglue.java.util.MapEntryGlue entry = (com.melsabex.dotnetglue.java.util.MapEntryGlue)tmpArray[j];
                debugNode = debugNode + "  [" + entry.getKey() + "=" + entry.getValue() + "]\n";
            }
            return debugNode;
        }

		private void addDependencyEdgesToReportingQueue(ListGlue edgeArray)
		{
			var cache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();

			// The whole array is sent only when some uniqueness check set the propagation flag to
			// 1. Otherwise nothing is reported and the array is kept.
			if (cache != null && cache.getDependencyPropagationFlag() == 1)
			{
				IteratorGlue iter = edgeArray.iterator();
				int size = edgeArray.size();
                // The output array is sized from size() before iterating, so it assumes the list
                // does not change while it is being copied.
                BoundaryOnlyTransactionData[] reportData = new BoundaryOnlyTransactionData[size];
				int nodeId = 0;
				while (iter.hasNext())
				{
					BoundaryOnlyTransactionData data = (BoundaryOnlyTransactionData) iter.next();
					reportData[nodeId] = data;
					nodeId++;
				}
				if(fFeedback.isDebugEnabled())
					fFeedback.debug("BoundaryOnlyBlameStack: depPropFlag was 1, reporting Txns");
				reportTransactions(reportData);
			}
		}

		private void addHeadNodeToReportingQueue(BoundaryOnlyTransactionData data)
		{
			var cache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();

			if (cache != null && cache.getDependencyPropagationFlag() == 1)
			{
				if(fFeedback.isDebugEnabled())
					fFeedback.debug("BoundaryOnlyBlameStack: depPropFlag was 1, reporting Txns" + getStringRepresentation(data));
				reportTransactions(new BoundaryOnlyTransactionData[] { data });
			}
		}

		private string getStringRepresentation(BoundaryOnlyTransactionData data)
		{
			// An empty string is returned only when the first child has a name of its own.
			// Otherwise the plain resource name is the key, with no change of case.
			string representation = "";
			/*
			 * The purpose of this method is to return a String that represents Logical
			 * edge / dependency ,when this parent child pair is noticed beyond what are
			 * created by children leafer edges. It is really used to identify if a given
			 * edge is a deeper edge in a possibly chained implementation.
			 * 
			 * This is done to solve the following issue:
			 * 						A - B - C - D...((A - B
			 * )) - B - C''
			 * 
			 * Here one would like that every "B" implementation report only one edge ie
			 * A - B.
			 * If only node name is used as the cache key, this would result in A - B and B - C
			 * both getting reported. By using the child - parent combination we would end up
			 * reporting A - B, B - C, C - D, B - C'' which is incorrect
			 * 
			 * Hence the string built will have every other defining parameters that are part of
			 * the node associated with it.
			 */
			if (data.getSubNodeCount() > 0)
			{
				// use the name of the child too, to uniquely identify the component
				StringBuilder buf = new StringBuilder(data.getResource());
				if (data.getSubNode(0) != null)
				{
					buf.Append(data.getSubNode(0).getResource());
					if (buf != null)
					{
						representation = buf.ToString();
						representation = representation.ToLower().Trim(); // for case insensitive
							// caching
					}
					return representation;
				}
			}
			return data.getResource();
		}

		public virtual BlameStackSnapshot IBlameStack_getSnapshot(string component)
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		public virtual bool IBlameStack_isEmpty()
		{
			return fComponentStack.isEmpty();
		}

		/// <summary>
		/// Clears the per-instance state only. The per-thread seen-sets and flush time stay, so
		/// edges already seen stay suppressed after a teardown.
		/// </summary>
		public virtual void IBlameStack_tearDown()
		{
			fComponentStack.clear();
			clearDependencyArray();
			// Reset per-instance fields
			fTouchedBackend = false;
			fFoundUniqueCrossProcessEdge = false;
			fFoundUniqueDependency = false;
		}

		public virtual bool noteBoundaryError()
		{
			// no un-ending transactions
			return false;
		}

		private TransactionStackElement peek()
		{
			return fComponentStack.getTail();
		}

		/// <summary>
		/// Adds a new component to the end of the stack.
		/// </summary>
		/// <param name="component">
		///            the component. </param>
		private bool push(TransactionStackElement component)
		{
			bool wasEmpty = fComponentStack.isEmpty();
			bool newBlameStackBegins = true;
			if (newBlameStackBegins)
			{
				fComponentStack.add(component);
			}
			return wasEmpty;
		}

		private TransactionStackElement pop()
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			return fComponentStack.removeLast();
		}

		public virtual void debug_reportTransactions(BoundaryOnlyTransactionData data)
		{
		}

		//This method has been added to support the N-1 agent architecture
		public virtual string[] getDefaultBackendData()
		{
			//No need for implementation
			return null;
		}

		public virtual void setDefaultBackendComponent(string componentToReplace, string backendComponent)
		{
		}

		//This method has been added to support the new Blame stack API
		public virtual BlameStackSnapshot getDefaultBackendSnapshot()
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		//This method has been added to support the new Blame stack API
		public virtual int getSize()
		{
			return fComponentStack.getSize();
		}

		//This method has been added to support the new Blame stack API
		public virtual void removeMapComponent(IStackType type, string component)
		{
			if (type == getStackType())
			{
				handleRemove(component);
			}
		}

		//This method has been added to support the new Blame stack API
		public virtual void addMapComponent(IStackType type, string component)
		{
			if (type == getStackType())
			{
				handleAdd(component, null, null);
			}
		}

		//This method has been added to support the new Blame stack API
		public virtual void addMapComponent(IStackType type, string component, string paramName, string paramVal)
		{
			if (type == getStackType())
			{
				handleAdd(component, new PreformedCallback(paramName, paramVal), null);
			}
		}

		public virtual bool getHeadFilteringStatus()
		{
			return false;
		}


		public virtual bool shouldCurrentTraceBePropagated()
		{
			return false;
		}

		/// <summary>
		/// Adds the logicalCaller and logicalCallerNodeType params to the Transactiondata
		/// when a correlation id is present.
		/// The Correlation parameter itself is added at the external layer.
		/// </summary>
		/// <param name="parameters">
		///      Map to add the cor params to  </param>
		private void includeCorParams(MapGlue parameters)
		{
			var extGlueObj = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
			if (extGlueObj != null)
			{
				string uniquePrefix = extGlueObj.getCorrelationID();
				if (uniquePrefix != null)
				{
					string logicalCaller = extGlueObj.getIncomingCalledByNodeId();
					string logicalCallerNodeType = extGlueObj.getIncomingCalledByNodeType();

					parameters.put("CallerName", logicalCaller);
					parameters.put("CallerNodeType", logicalCallerNodeType);
				}
			}
		}

		//This method has been added to support the new Blame stack API
		public virtual void addMapComponent(IStackType type, string component, HashMapGlue params_Renamed)
		{
			string outgoingNode = (string)params_Renamed.remove(KIntroscopeExtensionConstants.kOutgoingNode);
			if (type == getStackType())
			{
				handleAdd(component, new PreformedCallback(params_Renamed), outgoingNode);
			}
		}

		public static IStackType getStackType()
		{
			return kStackType;
		}

		public virtual bool hasFrontBoundary()
		{
			return false;
		}

		public override string ToString()
		{
			string head = null, tail = null;
			BoundaryOnlyBlameStack.TransactionStackElement headTg = fComponentStack.getHead();
			BoundaryOnlyBlameStack.TransactionStackElement tailTg = fComponentStack.getTail();

			if (headTg != null)
			{
				head = headTg.getComponent();
			}

			if (tailTg != null)
			{
				tail = tailTg.getComponent();
			}
			return "[DependencyMapStack: head=" + head + ", tail=" + tail + "]";
		}

		public virtual void popMapComponent(IStackType stackType, string component)
		{
			//NO-OP For now
		}

		static BoundaryOnlyBlameStack()
		{
			kStackType = new AnonymousClassIStackType();
		    try
		    {
		        agent = AgentShim.getAgent();
				agent.IAgent_getConfigurationManager().add(new DependencyArrayMaxSizeProperty(agent, agent.IAgent_getModuleFeedback()), true);

		    }
		    catch (Exception)
		    {
		    }

			fTimeOfLastCacheFlush = new AnonymousClassThreadLocal();
			fCrossProcessEdgeMap = new AnonymousClassThreadLocal1();
			fNoticedDependenciesMap = new AnonymousClassThreadLocal2();
		}

		internal class AnonymousClassIStackType : IStackType
		{
		}

		internal class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new LongGlue(SystemGlue.currentTimeMillis());
			}
		}

		internal class AnonymousClassThreadLocal1 : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new HashSetGlue();
			}
		}

		internal class AnonymousClassThreadLocal2 : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new HashSetGlue();
			}
		}

		/// <summary>
		/// Hot configuration property that writes new values into the static cap, so the change
		/// applies to every instance at once.
		/// </summary>
		public class DependencyArrayMaxSizeProperty : com.melsabex.util.properties.hot.IntegerConfigurationProperty
		{
			internal DependencyArrayMaxSizeProperty(IAgent agent, IModuleFeedbackChannel feedback)
				: base(kDependencyArrayMaxSizeProperty, new IntegerGlue(kDefaultDependencyArrayMaxSize), feedback, null, agent.IAgent_getStringLocalizer())
			{
			}

			public override void set_Renamed(object newValue)
			{
				sDependencyArrayMaxSize = ((IntegerGlue) newValue).intValue();
			}
		}

		// Implementation classes

		/// <summary>
		/// an item on the stack.  contains only a component name, a parameter list, and a pointer to the
		/// next(/previous) element in the stack.
		/// </summary>
		protected internal class TransactionStackElement
		{
			private BoundaryOnlyBlameStack enclosingInstance;
			public BoundaryOnlyBlameStack Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			private BoundaryOnlyBlameStack fParent;
			internal string fComponent;
			private ListGlue fSubElements;

			public IComponentParameterCallback fCallback;
			public com.melsabex.introscope.agent.blame.ParameterGatheringCallback fParamCallback;

			internal HashMapGlue fParams;
			internal TransactionStackElement fPrevious;
			internal TransactionStackElement fNext;

			private void InitBlock(BoundaryOnlyBlameStack enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			/// <param name="component"> </param>
			/// <param name="callback"> </param>
			public TransactionStackElement(BoundaryOnlyBlameStack enclosingInstance, BoundaryOnlyBlameStack parent, string component, IComponentParameterCallback callback)
			{
				InitBlock(enclosingInstance);
				fParent = parent;
				fComponent = component;
				fCallback = callback;
				fParamCallback = null;
				fSubElements = null;
				fPrevious = fNext = null;
			}

			public virtual void setParameters(HashMapGlue parameters)
			{
				fParams = parameters;
			}

			public virtual HashMapGlue getParameters()
			{
				if (fParams == null)
				{
					fParams = new HashMapGlue();
				}
				return fParams;
			}

			public virtual string getComponent()
			{
				return fComponent;
			}

			public virtual void addSubElement(BoundaryOnlyTransactionData elementData)
			{
				if (fSubElements == null)
				{
					fSubElements = new ArrayListGlue();
				}
				fSubElements.add(elementData);
			}	

			internal virtual void addAfter(TransactionStackElement oldTail)
			{
				oldTail.fNext = this;
				fPrevious = oldTail;
				fNext = null;
			}

			internal virtual TransactionStackElement getPrevious()
			{
				return fPrevious;
			}
			/// <summary>
			/// Builds a snapshot of this element. The parameters are gathered again from the
			/// callback on each call, so later added parameters show up in later snapshots.
			/// </summary>
			public virtual BoundaryOnlyTransactionData markDependency(bool resetSubElements)
			{
				BoundaryOnlyTransactionData[] subElementArray = null;
				if (fSubElements != null)
				{
					subElementArray = new BoundaryOnlyTransactionData[fSubElements.size()];
					subElementArray = (BoundaryOnlyTransactionData[]) fSubElements.toArray(subElementArray);
				}

				if (resetSubElements)
				{
					fSubElements = null;
				}

				// 3 is only the starting capacity of the map, not a limit on the number of
				// parameters.
				HashMapGlue paramMap = new HashMapGlue(3);
				fParent.addCallbackParameters(fCallback, paramMap);

				return new BoundaryOnlyTransactionData(fComponent, paramMap, subElementArray);
			}

			public virtual BoundaryOnlyTransactionData finish(bool shouldIncludeOneTimeParams)
			{
				BoundaryOnlyTransactionData[] subElementArray = null;
				if (fSubElements != null)
				{
					subElementArray = new BoundaryOnlyTransactionData[fSubElements.size()];
					subElementArray = (BoundaryOnlyTransactionData[]) fSubElements.toArray(subElementArray);
				}

				HashMapGlue paramMap = new HashMapGlue(3);
				fParent.addCallbackParameters(fCallback, paramMap);
				return new BoundaryOnlyTransactionData(fComponent, paramMap, subElementArray);
			}

			/// <summary>
			/// The first call wraps the existing callback in a compound callback, so parameters
			/// added later are gathered along with the original ones. Later calls reuse the same
			/// gatherer.
			/// </summary>
			public virtual void addCallbackParams(string paramName, string paramValue)
			{
				if (fParamCallback == null)
				{
					fParamCallback = new com.melsabex.introscope.agent.blame.ParameterGatheringCallback();
					fCallback = new com.melsabex.introscope.agent.blame.CompoundComponentParameterCallback(fCallback, fParamCallback);
				}
				fParamCallback.addParameter(paramName, paramValue);
			}
		}
	}

}

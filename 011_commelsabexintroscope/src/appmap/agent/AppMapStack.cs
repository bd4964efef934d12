/*
 * Keeps a stack of component entries for one stack type and turns each pop into application-map
 * reports sent through a decision-support oracle. addMapComponent and directAddMapComponent push
 * entries onto the tail. removeMapComponent and directRemoveMapComponent pop the tail and treat
 * the new tail as the caller. If the stack is now empty, the caller is a remote or external one.
 * For each owner the oracle lists, the pop may build vertices and report an edge, node metrics or
 * a parent-child relation. Each report carries a callback that reverts the oracle's uniqueness
 * record if the send fails. The cross-process data cache and a static thread-local vertex are
 * shared with other stacks on the same thread.
 */
using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.appmap.agent.trace;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.appmap.agent
{
	/// <summary>
	/// Most blame-stack members are empty or return fixed values; IBlameStack_addExtraParameter,
	/// IBlameStack_isEmpty and IBlameStack_tearDown act on the component stack.
	/// </summary>
	public class AppMapStack : IAppMapStack, IBlameStack
	{
        private static readonly Module kModule = new Module("AppMapStack");

		/// <summary>
		/// Doubly linked list whose head is the first entry pushed and whose tail is the current
		/// top; peek, push and pop all work on the tail.
		/// </summary>
		private StackLinkedList  fComponentStack;
		/// <summary>
		/// Holds (element, parent) pairs from pops seen while a local owner was a delayed instance.
		/// They are replayed for the next non-delayed local owner and then cleared.
		/// </summary>
		private HashSetGlue fDelayedEdgeSet;

		/// <summary>
		/// Compared by reference (==) with the type passed to the add and remove entry points, so
		/// only the same instance matches.
		/// </summary>
		private IStackType fType;
		/// <summary>
		/// Passed to the oracle as the edge type in every unique candidate and getNode call.
		/// </summary>
		private String fTypeString;
		/// <summary>
		/// Key used to ask the oracle for the current owner repository, and shown in trace output.
		/// </summary>
		private String fOwnerString;

		private IAgent fAgent;
		
		/// <summary>
		/// True only when an oracle was supplied; the add and remove entry points that lead to
		/// oracle calls check it first.
		/// </summary>
		private bool fShouldRun;

                /// <summary>
                /// Component name given to the last handleRemove that left the stack non-empty;
                /// reset to null when a pop empties the stack and when addMapComponent with
                /// parameters pushes.
                /// </summary>
                private String fLastPoppedComponent;

		private IAppMapDecisionSupportBean fOracle;

		/// <summary>
		/// Static and thread-local, so every AppMapStack on a thread shares one slot. It holds a
		/// vertex stored when a pop had unique metrics. A later parent-level pop pairs that vertex
		/// with its own as a parent-child relation.
		/// </summary>
		private static ThreadLocalGlue fChildInChildParentRelation = new  ThreadLocalGlue();
		
		/// <summary>
		/// A null oracle leaves fShouldRun false, which turns the gated add and remove entry points
		/// into no-ops.
		/// </summary>
		public AppMapStack (IAgent agent, IStackType type, String typeString, String ownerString, IAppMapDecisionSupportBean oracle)
		{
			fAgent = agent;
			fType = type;
			fTypeString = typeString;
			fOwnerString = ownerString;
			
			fComponentStack = new StackLinkedList();
			fDelayedEdgeSet = new HashSetGlue();

			fOracle = oracle;
			fShouldRun = (fOracle != null);

                        fLastPoppedComponent = null;
		}

		/// <summary>
		/// The boundary hooks do nothing in this stack.
		/// </summary>
		public virtual void setEndBoundary(String component)
		{
		}

		public virtual void setFrontBoundary(String component)
		{
		}

		public virtual void endBoundaryPopped(String component)
		{
		}

		public virtual void frontBoundaryPopped(String component)
		{
		}

		/// <summary>
		/// The blame-stack add overloads do nothing; entries are pushed only through handleAdd.
		/// </summary>
		public virtual void IBlameStack_addComponent(String component)
		{
		}


		public virtual void IBlameStack_addComponent(String component, String paramName, String paramValue)
		{
		}

		public virtual void IBlameStack_addComponent(String component, IComponentParameterCallback callback)
		{
		}

		/// <summary>
		/// Attaches the pair to the current top entry and is ignored when the stack is empty. The
		/// value reaches the entry's parameter map only when markDependency runs at pop time.
		/// </summary>
		public virtual void IBlameStack_addExtraParameter(String paramName, String paramValue)
		{
			TransactionStackElement top = peek();
			if (top != null)
			{
				top.addCallbackParams(paramName, paramValue);
			}
		}
		
		/// <summary>
		/// Same as IBlameStack_addExtraParameter but targets the head, the first entry pushed,
		/// which stays in place until the stack empties.
		/// </summary>
		public virtual void addRootParameter(String key, String value)
		{
			if (fComponentStack != null)
			{
				TransactionStackElement start = fComponentStack.getHead();
				if (start != null)
				{
					start.addCallbackParams(key, value);
				}
			}
		}

		/// <summary>
		/// Runs the callback to fill the map. Interrupt and abort exceptions are rethrown. Any
		/// other exception is logged at verbose level, and a failure while logging is swallowed, so
		/// a failing callback never stops handleRemove.
		/// </summary>
		private void addCallbackParameters(IComponentParameterCallback callback, MapGlue map)
		{
			try
			{
				if (callback != null)
				{
					callback.IComponentParameterCallback_addParameters(map);
				}
			}
			catch (System.Threading.ThreadInterruptedException e)
			{
				throw e;
			}
			catch (System.Threading.ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception ex)
			{
				try
				{
					getFeedback().verbose(kModule, getLocalizer().IStringLocalizer_getLocalizedString("Agent_Transaction_Trace_Error_Accessing_Parameters"));
					getFeedback().verbose(ex);
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					throw e;
				}
				catch (System.Threading.ThreadAbortException e)
				{
					throw e;
				}
				catch (Exception)
				{

				}				
			}
		}

		/// <summary>
		/// The oracle's answer decides reporting; a true result is undone by the on-sent callback
		/// if the send fails.
		/// </summary>
		private bool evaluateCrossProcessUniqueness(IUniqueCandidate component)
		{
			return getOracleInstance().evaluateCrossProcessUniqueness(component);
		}
		
		private bool evaluateDependencyUniqueness(IUniqueCandidate component)
		{
			return getOracleInstance().evaluateDependencyUniqueness(component);
		}
		
		/// <summary>
		/// The entry gets a fresh empty parameter map and the current application owner, and
		/// becomes the new tail.
		/// </summary>
		private void handleAdd(String component, IComponentParameterCallback callback, IAppMapOwner currentOwner)
		{
			TransactionStackElement element = new AppMapStack.TransactionStackElement(this, component, callback, currentOwner);
			push(element);
		}

		/// <summary>
		/// The given map is stored in the entry as is, so later writes through markDependency land
		/// in the caller's map object.
		/// </summary>
		private void handleAdd(String component, MapGlue parameters, IComponentParameterCallback callback, IAppMapOwner currentOwner)
		{
			TransactionStackElement element = new AppMapStack.TransactionStackElement(this, component, parameters, callback, currentOwner);
			push(element);
		}

		public virtual void IBlameStack_removeComponent(String component)
		{
		}

		/// <summary>
		/// Pairs the caller-side vertex of an edge with the callback that reverts the edge's
		/// uniqueness on a failed send; evaluateEdgeUniqueness returns null instead when there is
		/// no edge to report.
		/// </summary>
		private class TailCallbackWrapper
		{
			internal ICallBackOnSent callback;
			internal IAppMapStackCollectDataStructure fTail;

			public TailCallbackWrapper (IAppMapStackCollectDataStructure tail, ICallBackOnSent callback2)
			{
				fTail = tail;
				callback = callback2;
			}
		}

		/// <summary>
		/// Pops whatever is on top; component is only recorded as the last popped name. An empty
		/// stack makes this a no-op. The popped element and its new parent both flush their
		/// callback parameters before uniqueness is evaluated, because the vertices read nodeType
		/// from those maps.
		/// </summary>
		private void handleRemove(String component, IComponentParameterCallback endCallback, ICallBackOnSent callbackOnError, bool handleCrossCorrelation)
		{
            if(getFeedback().isTraceEnabled(kModule))
            {
                getFeedback().trace(kModule, "(" + fOwnerString + ") handleRemove " + component + " cacheFlag " + getSharedProcessDataCache().getDependencyPropagationFlag());
            }
            Assertion.melsabexAssert(false);

			if(!(fComponentStack.isEmpty()))
			{
				bool metricsEnabled = AppMapService.areMetricsEnabled();

				TransactionStackElement element = pop();

				// After a pop that empties the stack, peekLastMapComponentWasMe returns false
				// until another pop leaves entries behind.
				if(fComponentStack.isEmpty())
                {
                    if(getFeedback().isTraceEnabled(kModule))
                    {
                        getFeedback().trace(kModule, "(" + fOwnerString + ") is now empty.");
                    }
                    fLastPoppedComponent = null;
                }
				else
                {
					fLastPoppedComponent = component;
                }

                Assertion.melsabexAssert(false);

				element.markDependency();
				
				// The new tail is the caller of the popped element, or null when the popped
				// element was the root.
				TransactionStackElement root = peek();
				SharedCrossProcessData sharedData = getSharedProcessDataCache();
				if(root != null)
                {
					// The parent's callback parameters are flushed again on each child pop, so
					// values added to it since the last pop also reach its map.
					root.markDependency();
					// Only removeMapComponent passes true; direct removals leave the cross-process
					// calling component unchanged. Example: stack [A, B], pop B: the calling
					// component becomes A with A's nodeType. Popping A then sets both to null.
					if(handleCrossCorrelation)
                    {
						AppMapCrossProcessHelper.setCallingComponentName(sharedData, getStackType(), root.getComponent());
						AppMapCrossProcessHelper.setCallingComponentType(sharedData, (String) root.getParameters().getValue("nodeType"));
					}
				}
				else if(handleCrossCorrelation)
                {
					AppMapCrossProcessHelper.setCallingComponentName(sharedData, getStackType(), (String) null);
					AppMapCrossProcessHelper.setCallingComponentType(sharedData, (String) null);
				}

				IOwnerRepository repository = getOracleInstance().getCurrentOwnerList(fOwnerString);
				// With no owners, the pop still changed the stack and cross-process data but
				// reports nothing.
				if(repository == null || repository.isEmpty())
					return;
				
				MapGlue uniqueMetrics = null;
				// Node metrics are evaluated only for the class-method-app stack type and only
				// when metrics are enabled.
				if(metricsEnabled && getStackType() == AppMapService.kStackTypeClassMethodApp)
                    uniqueMetrics = getUniqueMetrics(element);
				
				String eTypeString = fTypeString;
				bool isParentLevel = getOracleInstance().isParentLevel(eTypeString);
				
				//we handle local owners here
				if(repository.hasLocalOwners())
                {
					IteratorGlue localOwners = repository.getCurrentLocalOwners().iterator();
					while(localOwners.hasNext())
                    {
						IAppMapOwner owner = (IAppMapOwner) localOwners.next();
						if(owner.isDelayedInstance())
                        {
							fDelayedEdgeSet.add(new AppMapStack.DelayedEdge(element, root));
						}
						else
                        {
							if(!(fDelayedEdgeSet.isEmpty()))
                            {
								IteratorGlue delayedEdgesSetIterator = fDelayedEdgeSet.iterator();
								while(delayedEdgesSetIterator.hasNext())
                                {
									DelayedEdge edge = (DelayedEdge) delayedEdgesSetIterator.next();
									handleOwnersEdges(sharedData, edge.getElement(), edge.getParent(), null, isParentLevel, owner, repository, false, endCallback, callbackOnError);
								}
								// Cleared after the first non-delayed owner, so later owners in
								// the same loop do not replay the queued pairs.
								fDelayedEdgeSet.clear();
							}
							handleOwnersEdges(sharedData, element, root, uniqueMetrics, isParentLevel, owner, repository, false, endCallback, callbackOnError);
						}
					}
				}
				
				// Remote owners are passed isRemote true, so a root-level pop takes its caller
				// from the cross-process data instead of the external placeholder.
				if(repository.hasRemoteOwners())
                {
					IteratorGlue remoteOwners = repository.getCurrentRemoteOwners().iterator();
					while(remoteOwners.hasNext())
                    {
						IAppMapOwner owner = (IAppMapOwner) remoteOwners.next();
						handleOwnersEdges(sharedData, element, root, uniqueMetrics, isParentLevel, owner, repository, true, endCallback, callbackOnError);
					}
				}
			}
		}

        private IAppMapOwner getCurrentOwner() {
            return AppMapNameHelperFactory.getCurrentApplicationOwner();
        }

		/// <summary>
		/// Builds the popped element's vertex only if it is needed: when metrics are unique, when
		/// the edge is unique, or when this is a parent level and a thread-local vertex is waiting.
		/// A null vertex, which happens when the element has no nodeType, ends the call without
		/// touching the thread-local.
		/// </summary>
		private void handleOwnersEdges(SharedCrossProcessData cache, TransactionStackElement element, TransactionStackElement parent, MapGlue uniqueMetrics, bool isParentLevel, IAppMapOwner owner, IOwnerRepository repository, bool isRemote, IComponentParameterCallback endCallback, ICallBackOnSent callbackOnError)
		{
			IAppMapStackCollectDataStructure vertex = null;
			
			TailCallbackWrapper tailOnCallBack = evaluateEdgeUniqueness(cache, parent, element, owner, isRemote, repository, endCallback, callbackOnError);
			
			bool hasUniqueEdge = (tailOnCallBack != null);
			
			bool hasUniqueMetrics = (uniqueMetrics != null);
			
			bool hasParentChildEdgeCandidate = (fChildInChildParentRelation.getValue() != null);
		
			if(hasUniqueMetrics || hasUniqueEdge || (isParentLevel && hasParentChildEdgeCandidate))
            {
				vertex = createVertexFromElement(element, endCallback);
			}
			
			if(vertex == null)
				return;
			
			if(hasUniqueMetrics)
            {
				reportMetricsForVertex(getOracleInstance(), vertex, uniqueMetrics, callbackOnError);
				// Leaves this vertex for a parent-level pop on the same thread to pair with.
				fChildInChildParentRelation.setValue(vertex);
				
			}
			if(isParentLevel)
            {
				// When this same call had unique metrics, the value read here is the vertex just
				// stored above, so both keys of the relation come from that vertex.
				IAppMapStackCollectDataStructure parentVertex = (IAppMapStackCollectDataStructure) fChildInChildParentRelation.getValue();
				
				if(parentVertex != null)
                {
					IUniqueCandidate parentChildRelation = AUniqueCandidate.getInstance(parentVertex.getUniqueKeyObject(), vertex.getUniqueKeyObject());
					if(getOracleInstance().evaluateParentChildUniqueness(parentChildRelation))
                    {
						getOracleInstance().reportParentChildRelation(new AnonymousClassICallBackOnSent(parentChildRelation, callbackOnError, this) , vertex, parentVertex);
					}
				}
			}
			// Without unique metrics the thread-local slot is emptied, so an older vertex is not
			// paired with a later pop.
			if(!hasUniqueMetrics)
            {
				fChildInChildParentRelation.setValue(null);
			}
			if(hasUniqueEdge)
            {
				// The popped element's vertex is the edge head and the caller vertex from the
				// wrapper is the tail.
				reportEdge(tailOnCallBack.callback, vertex, tailOnCallBack.fTail, owner, vertex.getOwner(), tailOnCallBack.fTail.getOwner());
			}
		}

		/// <summary>
		/// Two cases. With no parent, the caller is either the remote caller recorded in the
		/// cross-process data with the last remote owner, or the external placeholder with the null
		/// owner. The key combines element, caller and owner. With a parent, the key is (parent
		/// component, child component, type, owner), and the caller vertex comes from the parent's
		/// nodeType and owner.
		/// </summary>
		private TailCallbackWrapper evaluateEdgeUniqueness(SharedCrossProcessData cache, TransactionStackElement parent, TransactionStackElement element, IAppMapOwner owner, bool isRemote, IOwnerRepository repository, IComponentParameterCallback endCallback, ICallBackOnSent callbackOnError)
		{
			if(parent == null)
            {
				String callingComponent = null;
				String callingType = null;
				String callingHost = null;
				String callingProcess = null;
				String callingAgent = null;
				IAppMapOwner callingOwner = null;
				if(isRemote)
                {
					callingComponent = AppMapCrossProcessHelper.getCallingComponentName(cache, getStackType());
					callingType = AppMapCrossProcessHelper.getCallingComponentType(cache);
					callingHost = AppMapCrossProcessHelper.getCallingHost(cache);
					callingProcess = AppMapCrossProcessHelper.getCallingProcess(cache);
					callingAgent = AppMapCrossProcessHelper.getCallingAgent(cache);
					callingOwner = repository.getLastRemoteOwner();
				}
				else
                {
					callingComponent = "OutsideWorld";
					callingType = "External";
					callingHost = AppMapCrossProcessHelper.kExternalCallerHost;
					callingProcess = AppMapCrossProcessHelper.kExternalCallerProcess;
					callingAgent = AppMapCrossProcessHelper.kExternalCallerAgent;
					callingOwner = AppDef.getNullInstance();
				}

				String eTypeString = fTypeString;
				
				AUniqueCandidate callerInstanceKey = AUniqueCandidate.getInstance(callingComponent, callingType, eTypeString, callingHost, callingProcess, callingAgent);
				AUniqueCandidate keyInMap = AUniqueCandidate.getInstance(element.getComponent(), callerInstanceKey, owner);
				
				if(evaluateCrossProcessUniqueness(keyInMap))
                {
                    if(getFeedback().isTraceEnabled(kModule))
                    {
                        getFeedback().trace(kModule, "parent is null and crossprocess is unique");
                    }
                    MapGlue additionalProps = getUserDefinedProperties(endCallback);				
					
					// The caller vertex is built with host, process and agent, unlike the
					// parent-based vertex below which passes null for all three.
					IAppMapStackCollectDataStructure headVertex = getOracleInstance().getNode(callingHost, callingProcess, callingAgent, callingComponent, callingType, eTypeString, false, additionalProps, callingOwner);
					
					ICallBackOnSent onSentCallback = new AnonymousClassICallBackOnSent1(keyInMap, callbackOnError, this);
					
					return new TailCallbackWrapper(headVertex, onSentCallback);
				}
				else
                {
                    if(getFeedback().isTraceEnabled(kModule))
                    {
                        getFeedback().trace(kModule, "Edge is not unique. Skipping it.");
                    }
                    return null;
				}	
			}
			else
            {
				IUniqueCandidate dependencyUniqueCandidate = getUniqueCandidateDependency(parent, element, owner);
				
				if(evaluateDependencyUniqueness(dependencyUniqueCandidate))
                {
					Object nodeType = null;
					MapGlue rootParamsMap = null;
					if(parent != null)
                    {
						if((rootParamsMap = parent.getParameters()) != null)
                        {
							nodeType = rootParamsMap.getValue("nodeType");
						}
					}
					// A parent without nodeType yields no edge.
					if(nodeType == null)
						return null;
					String nodeTypeString = nodeType.ToString();
					String eTypeString = fTypeString;
					MapGlue additionalProps = getUserDefinedProperties(endCallback);
					
					// getNode gets false here and true when createVertexFromElement builds the
					// popped element's own vertex.
					IAppMapStackCollectDataStructure rootVertex = getOracleInstance().getNode(null, null, null, parent.getComponent(), nodeTypeString, eTypeString, false, additionalProps, parent.fOwner);
					
					ICallBackOnSent onSentCallback = new AnonymousClassICallBackOnSent2(dependencyUniqueCandidate, callbackOnError, this);
					
					return new TailCallbackWrapper(rootVertex, onSentCallback);
				}
				else
                {
                    if(getFeedback().isTraceEnabled(kModule))
                    {
                        getFeedback().trace(kModule, "Edge is not unique. Skipping it.");
                    }
                    return null;
				}	
			}
		}
		
		/// <summary>
		/// A null result means hasUniqueMetrics is false in handleOwnersEdges.
		/// </summary>
		private MapGlue getUniqueMetrics(TransactionStackElement element)
		{
			MapGlue metrics = MetricNamesThreadLocalHelper.evaluateMetrixUniquenes(getOracleInstance());
			if(getFeedback().isTraceEnabled(kModule))
            {
				getFeedback().trace(kModule, "Evaluating metrix uniquenes: " + element.getComponent() + ";" + SupportClass.CollectionToString(metrics));
			}
			return metrics;
		}
		
		/// <summary>
		/// Returns null when the element or its map is missing or the map has no nodeType; the
		/// nodeType value is passed on as its ToString text.
		/// </summary>
		private IAppMapStackCollectDataStructure createVertexFromElement(TransactionStackElement element, IComponentParameterCallback endCallback)
		{
			Object nodeType = null;
			MapGlue rootParamsMap = null;
			if(element != null)
            {
				if((rootParamsMap = element.getParameters()) != null)
                {
                    nodeType = rootParamsMap.getValue("nodeType");
				}
			}
			if(nodeType == null)
				return null;
			String nodeTypeString = nodeType.ToString();
			MapGlue additionalProps = getUserDefinedProperties(endCallback);
			IAppMapStackCollectDataStructure vertex = getOracleInstance().getNode(null, null, null, element.getComponent(), nodeTypeString, fTypeString, true, additionalProps, element.fOwner);
			return vertex;
		}
		
		/// <summary>
		/// Calls endCallback unconditionally and does not catch its exceptions, which is why the
		/// remove paths substitute kNullCallback for a null callback.
		/// </summary>
		private MapGlue getUserDefinedProperties(IComponentParameterCallback endCallback)
		{
			HashMapGlue mapToAddParameters = new HashMapGlue();
			endCallback.IComponentParameterCallback_addParameters((MapGlue) mapToAddParameters);
			return mapToAddParameters;
		}

		/// <summary>
		/// The edge is built from the cloneObject result of the head. A null edge from the oracle
		/// sends nothing. Otherwise the edge gets correlation parameters and is sent as a one-item
		/// list.
		/// </summary>
		private void reportEdge(ICallBackOnSent callback, IAppMapStackCollectDataStructure head, IAppMapStackCollectDataStructure tail, IAppMapOwner owner, IAppMapOwner headOwner, IAppMapOwner tailOwner)
		{
			head = (IAppMapStackCollectDataStructure) head.cloneObject();
			IAppMapStackCollectDataStructure edge = getOracleInstance().getEdge(owner, head, tail, headOwner, tailOwner);
			
			if(edge != null)
            {
				includeCorParams(edge.getParameters());
				ListGlue edgeList = new ArrayListGlue();
				edgeList.add(edge);
				getOracleInstance().reportEdge(callback, edgeList);
			}
		}

		private IUniqueCandidate getUniqueCandidateDependency(TransactionStackElement parent, TransactionStackElement child, IAppMapOwner owner)
		{
			String eTypeString = fTypeString;
			IUniqueCandidate key = AUniqueCandidate.getInstance(parent.getComponent(), child.getComponent(), eTypeString, owner);
			return key;
		}

		/// <summary>
		/// The blame snapshot is always the shared empty snapshot.
		/// </summary>
		public virtual BlameStackSnapshot IBlameStack_getSnapshot(String component)
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}
		
		public virtual bool IBlameStack_isEmpty()
		{
			return fComponentStack.isEmpty();
		}

		/// <summary>
		/// Also empties the thread-local slot, which other AppMapStack instances on the same thread
		/// read.
		/// </summary>
		public virtual void IBlameStack_tearDown()
		{
			fComponentStack.clear();
			fDelayedEdgeSet.clear();
			fChildInChildParentRelation.setValue(null);
		}

		public virtual bool noteBoundaryError()
		{
			return false;
		}

		private TransactionStackElement peek()
		{
			return fComponentStack.getTail();
		}

		private void push(TransactionStackElement component)
		{
			fComponentStack.add(component);
		}
		
		/// <summary>
		/// removeLast returns null on an empty list; handleRemove checks isEmpty before calling.
		/// </summary>
		private TransactionStackElement pop()
		{
                    Assertion.melsabexAssert(false);
			return fComponentStack.removeLast();
		}

		public virtual String[] getDefaultBackendData()
		{
			return null;
		}

		public virtual void setDefaultBackendComponent(String componentToReplace, String backendComponent)
		{
		}

		public virtual BlameStackSnapshot getDefaultBackendSnapshot()
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}
	
		public virtual int getSize()
		{
			return fComponentStack.getSize();
		}

		/// <summary>
		/// Uses kNullCallback so getUserDefinedProperties can call the end callback without a null
		/// check.
		/// </summary>
		public virtual void removeMapComponent(IStackType type, String component)
		{
			if(fShouldRun && type == getStackType())
            {
				handleRemove(component, IComponentParameterCallback_Fields.kNullCallback, null, true);
			}
		}

		/// <summary>
		/// Unlike the overload taking a parameter map, this one leaves the cross-process calling
		/// component and fLastPoppedComponent unchanged.
		/// </summary>
		public virtual void addMapComponent(IStackType type, String component)
		{
			if(fShouldRun && type == getStackType())
            {
				handleAdd(component, IComponentParameterCallback_Fields.kNullCallback, getCurrentOwner());
			}
		}

		public virtual void addMapComponent(IStackType type, String component, String paramName, String paramVal)
		{
			if(fShouldRun && type == getStackType())
            {
				handleAdd(component, new AppMapStack.AppMapPreformedCallback(paramName, paramVal), getCurrentOwner());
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
		/// Writes the single name/value pair if a name is set, then copies the stored map. The
		/// identity check skips copying a map into itself, which matters when the element's map and
		/// this callback's map are the same object.
		/// </summary>
		public class AppMapPreformedCallback : PreformedCallback
		{
			public AppMapPreformedCallback(HashMapGlue parameters) : base(parameters)
			{
			}

			public AppMapPreformedCallback(String paramName, String paramValue) : base(paramName, paramValue)
			{
			}

			public override void IComponentParameterCallback_addParameters(MapGlue parameters)
			{
				if(fName1 != null)
                {
					parameters.put(fName1, fValue1);
				}
				if((parameters != fParams) && (fParams != null) && (fParams.size() > 0))
                {
					parameters.putAll(fParams);
				}
			}
		}

		/// <summary>
		/// Adds parameters only when the cache and a correlation ID exist; the sequence number is
		/// added when present. CallerName is put even when its value is null.
		/// </summary>
		private void includeCorParams(MapGlue parameters)
		{
			SharedCrossProcessData sPData = getSharedProcessDataCache();
			if(sPData != null)
            {
				String corCPData = sPData.getCorrelationID();
				if(corCPData != null)
                {
					parameters.put("CorCrossProcessData", corCPData);
					SequenceId seqId = sPData.getSeqID();
					if(seqId != null)
                    {
						String seqNoCPData = seqId.getSequenceId();
						if(seqNoCPData != null)
                        {
							parameters.put("SeqNoCrossProcessData", seqNoCPData);
						}
					}
                    String callerName = sPData.getIncomingCalledByNodeId();
                    parameters.put("CallerName", callerName);
				}
			}
		}

		/// <summary>
		/// Skips the fShouldRun and stack-type checks and leaves the cross-process data alone. The
		/// same map serves as the element's parameters and as the callback's source.
		/// </summary>
		public virtual void directAddMapComponent(String component, HashMapGlue parameters)
		{
			handleAdd(component, parameters, new AppMapStack.AppMapPreformedCallback(parameters), getCurrentOwner());
		}

		/// <summary>
		/// After the push, the pushed component and its nodeType become the cross-process calling
		/// component, and the last-popped name is reset.
		/// </summary>
		public virtual void addMapComponent(IStackType type, String component, HashMapGlue params_Renamed)
		{			
			if(fShouldRun && type == getStackType())
            {
				SharedCrossProcessData cache = getSharedProcessDataCache();
				handleAdd(component, params_Renamed, new AppMapStack.AppMapPreformedCallback(params_Renamed), getCurrentOwner());
				AppMapCrossProcessHelper.setCallingComponentName(cache, getStackType(), component);
				AppMapCrossProcessHelper.setCallingComponentType(cache, (String) params_Renamed.getValue("nodeType"));
				fLastPoppedComponent = null;
			}
		}

		public virtual void removeMapComponent(IStackType type, String component, IComponentParameterCallback endCallback)
		{
			if(fShouldRun && type == getStackType())
            {
				handleRemove(component, endCallback, null, true);
			}
		}

		/// <summary>
		/// Passes false for cross-correlation, so the cross-process calling component is not
		/// updated. A null end callback is replaced by kNullCallback.
		/// </summary>
		public virtual void directRemoveMapComponent(String component, IComponentParameterCallback endCallback, ICallBackOnSent callbackOnError)
		{
			if(fShouldRun)
            {
				if(endCallback == null)
                {
					handleRemove(component, IComponentParameterCallback_Fields.kNullCallback, callbackOnError, false);
				}
				else
                {
					handleRemove(component, endCallback, callbackOnError, false);
				}
			}
		}

		public virtual void directRemoveMapComponent(String component, IComponentParameterCallback callback)
		{
			directRemoveMapComponent(component, callback, null);
		}

		public virtual bool hasFrontBoundary()
		{
			return false;
		}

		private IModuleFeedbackChannel getFeedback()
		{
			return fAgent.IAgent_getModuleFeedback();
		}

		private IStringLocalizer getLocalizer()
		{
			return fAgent.IAgent_getStringLocalizer();
		}

		private IAppMapDecisionSupportBean getOracleInstance()
		{
			return fOracle;
		}

		/// <summary>
		/// Shows the head (first pushed) and tail (current top) names; both are null for an empty
		/// stack.
		/// </summary>
		public override String ToString()
		{
			String head = null;
			String tail = null;
			TransactionStackElement element = fComponentStack.getHead();
			TransactionStackElement element2 = fComponentStack.getTail();
			if(element != null)
            {
                head = element.getComponent();
			}
			if(element2 != null)
            {
				tail = element2.getComponent();
			}
			return "[AppMapStackStack: head=" + head + ", tail=" + tail + "]";
		}
		
		protected internal static SharedCrossProcessData getSharedProcessDataCache()
		{
			return ComponentTracer.staticGetCrossProcessDataCache();
		}

		/// <summary>
		/// Example: metrics {k1: c1} yields metricNodeMap {tail: {k1: c1.getMetric()}} and revert
		/// list [c1]. Null or empty metrics send nothing.
		/// </summary>
		private static void reportMetricsForVertex(IAppMapDecisionSupportBean oracle, IAppMapStackCollectDataStructure tail, MapGlue metrics, ICallBackOnSent callbackOnError)
		{
			if(metrics != null && metrics.size() > 0)
            {
				MapGlue metricNodeMap = new HashMapGlue();
				MapGlue metricsOnCandidateMap = new HashMapGlue();
				ListGlue reportedMetrics = new ArrayListGlue();
				
				IteratorGlue mapIterator = metrics.entrySet().iterator();
				while(mapIterator.hasNext())
                {
					MapEntryGlue entry = (MapEntryGlue) mapIterator.next();
					IUniqueCandidate candidateKey = (IUniqueCandidate) entry.getValue();
                    String name = candidateKey.getMetric();
					
					reportedMetrics.add(candidateKey);
					metricsOnCandidateMap.put(entry.getKey(), name);
				}
				metricNodeMap.put(tail, metricsOnCandidateMap);
				oracle.reportMetrics(new AnonymousClassICallBackOnSent3(reportedMetrics, oracle, callbackOnError), metricNodeMap);
			}
		}
		
		/// <summary>
		/// True only when running, the type instance matches, and component equals the last popped
		/// name. Example: stack [A, B], removeMapComponent for B leaves "B" recorded, so a query
		/// for B returns true. After a pop empties the stack the name is null and the result is
		/// false.
		/// </summary>
		public virtual bool peekLastMapComponentWasMe(IStackType type, String component)
		{
			if(!fShouldRun)
                return false;
			return (type == getStackType() ) &&
				( (component != null) && (component.Equals(fLastPoppedComponent)) );
		}
				
		/// <summary>
		/// Removes the top only if its name equals component; it reports nothing, ignores
		/// fShouldRun and leaves fLastPoppedComponent unchanged.
		/// </summary>
		public virtual void popMapComponent(IStackType stackType, String component)
		{
			if((stackType == getStackType()) && !(fComponentStack.isEmpty()))
            {
				fComponentStack.pop(component);
			}
		}

		public virtual IStackType getStackType()
		{
			return fType;
		}
		
		/// <summary>
		/// Stack node carrying a component name, its parameter map, the owner current at push time,
		/// and the callback that fills the map; fParent is the owning stack whose
		/// addCallbackParameters runs the callback.
		/// </summary>
		public class TransactionStackElement
		{
			private AppMapStack fParent;
			internal String fComponent;
			public IComponentParameterCallback fCallback;
			public ParameterGatheringCallback fParamCallback;
			internal MapGlue fParams;
			internal TransactionStackElement fPrevious;
			internal TransactionStackElement fNext;
			internal IAppMapOwner fOwner;

			public TransactionStackElement (AppMapStack parent, String component, IComponentParameterCallback callback, IAppMapOwner currentOwner)
			{
				fParent = parent;
				fComponent = component;
				fCallback = callback;
				fOwner = currentOwner;
				
				fParamCallback = null;
				fPrevious = fNext = null;
				fParams = new HashMapGlue();
			}

			public TransactionStackElement(AppMapStack parent, String component, MapGlue parameters, IComponentParameterCallback callback, IAppMapOwner currentOwner)
			{
				fParent = parent;
				fComponent = component;
				fCallback = callback;
				fOwner = currentOwner;

				fParamCallback = null;
				fPrevious = fNext = null;
			
				if(parameters == null)
                {
					fParams = new HashMapGlue();
				}
				else
                {
					fParams = parameters;
				}
			}

			/// <summary>
			/// Runs the callback into fParams through the owner's error-absorbing helper;
			/// handleRemove calls it for both the popped element and its new parent.
			/// </summary>
			public virtual void markDependency()
			{
				fParent.addCallbackParameters(fCallback, fParams);
			}

			public virtual MapGlue getParameters()
			{
				return fParams;
			}

			public virtual String getComponent()
			{
				return fComponent;
			}

			/// <summary>
			/// Only links this node after oldTail; StackLinkedList.add updates the tail and size.
			/// </summary>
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
			/// The first call wraps the existing callback together with a new gathering callback so
			/// both run at markDependency; later calls add to the same gatherer.
			/// </summary>
			public virtual void addCallbackParams(String paramName, String paramValue)
			{
				if(fParamCallback == null)
                {
					fParamCallback = new ParameterGatheringCallback();
					fCallback = new CompoundComponentParameterCallback(fCallback, fParamCallback);
				}
				fParamCallback.addParameter(paramName, paramValue);
			}
			
			public override String ToString()
			{
				return getComponent();
			}
		}

		/// <summary>
		/// Equality and hash use the element and parent references, since TransactionStackElement
		/// does not override Equals; a null parent, from a root-level pop, is handled in both.
		/// </summary>
		private class DelayedEdge
		{
			private TransactionStackElement fElement;
			private TransactionStackElement fParent;

			public DelayedEdge (TransactionStackElement element, TransactionStackElement parent)
			{
				fElement = element;
				fParent = parent;
			}

			public virtual TransactionStackElement getElement()
			{
				return fElement;
			}

			public virtual TransactionStackElement getParent()
			{
				return fParent;
			}

			public override String ToString()
			{
				return fParent.ToString() + " -> " + fElement.ToString();
			}

			/// <summary>
			/// Combines the two reference hashes so that pairs Equals treats as equal hash alike.
			/// </summary>
			public override int GetHashCode()
			{
				int prime = 31;
				int result = 1;
				result = prime * result + (fElement == null ? 0 : fElement.GetHashCode());
				result = prime * result + (fParent == null ? 0 : fParent.GetHashCode());
				return result;
			}

			public override bool Equals(Object obj)
			{
				if(this == obj)
					return true;
				if(obj == null)
					return false;
				if(GetType() != obj.GetType())
					return false;
				DelayedEdge other = (DelayedEdge) obj;
				if(fElement == null)
				{
					if(other.fElement != null)
						return false;
				}
				else if(!fElement.Equals(other.fElement))
					return false;
				if(fParent == null)
				{
					if(other.fParent != null)
						return false;
				}
				else if(!fParent.Equals(other.fParent))
					return false;
				return true;
			}
		}

		/// <summary>
		/// The size counter moves with every link change; entries are added and removed only at the
		/// tail.
		/// </summary>
		private class StackLinkedList
		{
			private TransactionStackElement head;
			private TransactionStackElement tail;
			private int size_Renamed_Field;
			
			internal StackLinkedList()
			{
				init();
			}
			
			private void  init()
			{
				head = tail = null;
				size_Renamed_Field = 0;
			}
			
			internal virtual void clear()
			{
				init();
			}

			/// <summary>
			/// On an empty list the element becomes both head and tail; otherwise it is linked
			/// after the current tail.
			/// </summary>
			internal virtual void add(TransactionStackElement e)
			{
				if(tail == null)
                {
					head = tail = e;
				}
				else
                {
					e.addAfter(tail);
				}
				tail = e;
				size_Renamed_Field++;
			}

			internal virtual TransactionStackElement getHead()
			{
				return head;
			}

			internal virtual TransactionStackElement getTail()
			{
				return tail;
			}

			public virtual int getSize()
			{
				return size_Renamed_Field;
			}

			/// <summary>
			/// Example: [A, B]: tail becomes A, A.fNext is cleared and size goes to 1. Removing A
			/// then sets both head and tail to null.
			/// </summary>
			internal virtual TransactionStackElement removeLast()
			{
				TransactionStackElement t = tail;
				if(t != null)
                {
					tail = t.fPrevious;
					if(tail != null)
                    {
						tail.fNext = null;
					}
					else
                    {
						head = null;
					}
					size_Renamed_Field--;
				}
				return t;
			}
			
			internal virtual bool isEmpty()
			{
				return size_Renamed_Field == 0;
			}

			internal virtual int size()
			{
				return size_Renamed_Field;
			}

			/// <summary>
			/// Unlinks the tail exactly like removeLast, but only if its name equals component;
			/// otherwise the list is unchanged.
			/// </summary>
			public virtual void pop(String component)
			{
				TransactionStackElement t = tail;
				if(t != null && t.fComponent.Equals(component))
				{
					tail = t.fPrevious;
					if (tail != null)
                    {
						tail.fNext = null;
					} 
					else
                    {
						head = null;
					}
					size_Renamed_Field--;
				} 
			}
		}

		/// <summary>
		/// A failed send reverts the parent-child uniqueness so a later pop can report the relation
		/// again. The result is always forwarded to callbackOnError when one was given.
		/// </summary>
		private class AnonymousClassICallBackOnSent : ICallBackOnSent
		{
			public AnonymousClassICallBackOnSent(IUniqueCandidate parentChildRelation, ICallBackOnSent callbackOnError, AppMapStack enclosingInstance)
			{
				InitBlock(parentChildRelation, callbackOnError, enclosingInstance);
			}

			private void InitBlock(IUniqueCandidate parentChildRelation, ICallBackOnSent callbackOnError, AppMapStack enclosingInstance)
			{
				this.parentChildRelation = parentChildRelation;
				this.callbackOnError = callbackOnError;
				this.enclosingInstance = enclosingInstance;
			}

			private IUniqueCandidate parentChildRelation;
			private ICallBackOnSent callbackOnError;
			public virtual void onSent(bool sucess)
			{
				if(!sucess)
                {
					Enclosing_Instance.getOracleInstance().revertParentChildUniqueness(parentChildRelation);
				}
				if(callbackOnError != null)
                {
					callbackOnError.onSent(sucess);
				}
			}
	    
			private AppMapStack enclosingInstance;
			public AppMapStack Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}

		/// <summary>
		/// A failed send reverts the cross-process uniqueness of the external or remote caller
		/// edge, then forwards the result.
		/// </summary>
		private class AnonymousClassICallBackOnSent1 : ICallBackOnSent
		{
			public AnonymousClassICallBackOnSent1(AUniqueCandidate keyInMap, ICallBackOnSent callbackOnError, AppMapStack enclosingInstance)
			{
				InitBlock(keyInMap, callbackOnError, enclosingInstance);
			}

			private void InitBlock(AUniqueCandidate keyInMap, ICallBackOnSent callbackOnError, AppMapStack enclosingInstance)
			{
				this.keyInMap = keyInMap;
				this.callbackOnError = callbackOnError;
				this.enclosingInstance = enclosingInstance;
			}

			private AUniqueCandidate keyInMap;
			private ICallBackOnSent callbackOnError;
			public virtual void onSent(bool success)
			{
				if(!success)
                {
					Enclosing_Instance.getOracleInstance().revertCrossProcessUniqueness(keyInMap);
				}
				if(callbackOnError != null)
                {
					callbackOnError.onSent(success);
				}
			}
	    
			private AppMapStack enclosingInstance;
			public AppMapStack Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}

		/// <summary>
		/// A failed send reverts the parent-to-child dependency uniqueness, then forwards the
		/// result.
		/// </summary>
		private class AnonymousClassICallBackOnSent2 : ICallBackOnSent
		{
			public AnonymousClassICallBackOnSent2(IUniqueCandidate dependencyUniqueCandidate, ICallBackOnSent callbackOnError, AppMapStack enclosingInstance)
			{
				InitBlock(dependencyUniqueCandidate, callbackOnError, enclosingInstance);
			}

			private void InitBlock(IUniqueCandidate dependencyUniqueCandidate, ICallBackOnSent callbackOnError, AppMapStack enclosingInstance)
			{
				this.dependencyUniqueCandidate = dependencyUniqueCandidate;
				this.callbackOnError = callbackOnError;
				this.enclosingInstance = enclosingInstance;
			}

			private IUniqueCandidate dependencyUniqueCandidate;
			private ICallBackOnSent callbackOnError;
			public virtual void onSent(bool success)
			{
				if(!success)
                {
					Enclosing_Instance.getOracleInstance().revertDependencyUniqueness(dependencyUniqueCandidate);
				}
				if(callbackOnError != null)
                {
					callbackOnError.onSent(success);
				}
			}
	    
			private AppMapStack enclosingInstance;
			public AppMapStack Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
		}

		/// <summary>
		/// A failed send reverts the metric uniqueness of every candidate in revertList, then
		/// forwards the result.
		/// </summary>
		private class AnonymousClassICallBackOnSent3 : ICallBackOnSent
		{
			public AnonymousClassICallBackOnSent3(ListGlue revertList, IAppMapDecisionSupportBean oracle, ICallBackOnSent callbackOnError)
			{
				InitBlock(revertList, oracle, callbackOnError);
			}

			private void InitBlock(ListGlue revertList, IAppMapDecisionSupportBean oracle, ICallBackOnSent callbackOnError)
			{
				this.revertList = revertList;
				this.oracle = oracle;
				this.callbackOnError = callbackOnError;
			}

			private ListGlue revertList;
			private IAppMapDecisionSupportBean oracle;
			private ICallBackOnSent callbackOnError;
			public virtual void onSent(bool success)
			{
				if(!success)
                {
					IteratorGlue revertListIterator = revertList.iterator();
					while(revertListIterator.hasNext())
                    {
						IUniqueCandidate key = (IUniqueCandidate) revertListIterator.next();
						oracle.revertNodeMetricUniquenes(key);
					}
				}
				if(callbackOnError != null)
                {
					callbackOnError.onSent(success);
				}
			}
		}
	}
}

/*
 * Pushes a map component onto the boundary-only blame stack when a traced method starts and
 * removes it when the method finishes. startTrace joins the agent's three-part host/process/agent
 * triplet and the formatted component name with "|" to build a caller node id, for example
 * "h|p|a|Comp". It stores that id in the cross-process cache and collects it, any subclass
 * parameters and the outgoing sequence id into a parameter map. Only if the nodeType parameter
 * parses to a positive integer is the component added and the type cached. Every path that skips
 * the add stores false under "shouldMapTracerRun", and finishTrace reads this flag so removal
 * happens only after a real add.
 */
namespace com.melsabex.introscope.agent.extensions.trace
{
	using BoundaryOnlyBlameStack = com.melsabex.introscope.agent.extensions.transactiontrace.BoundaryOnlyBlameStack;
	using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;
	using IBlameStack = com.melsabex.introscope.agent.blame.IBlameStack;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
	using ReentrancyLevel = com.melsabex.introscope.agent.trace.ReentrancyLevel;
	using AttributeListing = com.melsabex.util.properties.AttributeListing;
	using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;

	/// <summary>
	/// This tracer adds a map component with a caller node id, a node type and an outgoing
	/// sequence number to the component blame stack, and removes it when the trace finishes.
	/// The node type is read from the nodeType tracer parameter and has to be a positive integer.
	/// </summary>
	public class MapEnablingTracer : com.melsabex.introscope.agent.trace.ASingleInstanceTracerFactory
	{
		private const string kMetricSeparator = "|";
		/// <summary>
		/// InvocationData key written only with false; when it is absent, finishTrace treats the
		/// component as added.
		/// </summary>
		private const string kShouldMapTracerRun = "shouldMapTracerRun";

		private string fName;

		public MapEnablingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			ComponentTracer tracer = getComponentTracer();
			//do nothing if map tracing shouldn't happen
			com.melsabex.dotnetglue.java.lang.BooleanGlue tracerRun = (com.melsabex.dotnetglue.java.lang.BooleanGlue) data.get_Renamed(kShouldMapTracerRun);
			// Only an explicit false skips removal; a null flag means startTrace reached
			// addMapComponent.
			if (tracerRun != null && !tracerRun.booleanValue())
			{
				return;
			}
			// startTrace saved the formatted name at this index, so removal targets the same
			// component that was added.
			string compName = data.getComponentNameAt(tracerIndex);
			IBlameStack currentStack = data.getStack(tracer, true);
			tracer.removeMapComponent(currentStack, BoundaryOnlyBlameStack.kStackType, compName);
		}

		private bool isNodeTypeValid(string nodeType)
		{
			bool result = false;
			// Stays -1 for null or unparsable input, so null, "abc", "0" and "-3" are all rejected
			// while "2" passes.
			int nodeIntType = -1;
			if (nodeType != null)
			{
				try
				{
					nodeIntType = com.melsabex.dotnetglue.java.lang.IntegerGlue.parseInt(nodeType);
				}
				catch (System.FormatException)
				{
					nodeIntType = -1;
				}
			}
			if (nodeIntType > 0)
			{
				result = true;
			}
			else
			{
				getAgent().IAgent_getModuleFeedback().debug("MapEnablingTracer will not run for this component: tracerParameter nodeType has to be set to a positive integer (" + nodeType + ")");
			}
			return result;
		}

		//this public method may be overridden in the subclasses
		public virtual string getNodeType(InvocationData data)
		{
			return getParameter("nodeType");
		}

		//this public method may be overridden in the subclasses
		public virtual void decorateOptionalParams(HashMapGlue @params, InvocationData data)
		{
			//put <key, value, key, value> information into the params collection
		}


		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			string mapComponent = getMapComponent(data);
			ComponentTracer tracer = getComponentTracer();
			com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData cache = tracer.getCrossProcessDataCache();
			string[] agentPath = getAgent().IAgent_getHostProcessAgentTriplet();
			System.Text.StringBuilder outgoingId = new System.Text.StringBuilder();
			// Each of the three parts must be non-null and non-blank; {"h","p","a"} yields
			// "h|p|a|" before the component name is appended below.
			if (agentPath.Length == 3)
			{
				for (int i = 0; i < agentPath.Length; i++)
				{
					if (agentPath[i] == null)
					{
						if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
						{
							getAgent().IAgent_getModuleFeedback().debug("MapEnablingTracer: error while accessing agent name (has null strings). MapTracer will not run for this invocation of  " + mapComponent);
						}
						// Marks this invocation so finishTrace does not try to remove a component
						// that was never added.
						data.put(kShouldMapTracerRun, new com.melsabex.dotnetglue.java.lang.BooleanGlue(false));
						return;
					}
					else if (agentPath[i].Trim().Length == 0)
					{
						if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
						{
							getAgent().IAgent_getModuleFeedback().debug("MapEnablingTracer: error while accessing agent name (has empty strings). MapTracer will not run for this invocation of  " + mapComponent);
						}
						data.put(kShouldMapTracerRun, new com.melsabex.dotnetglue.java.lang.BooleanGlue(false));
						return;
					}
					outgoingId.Append(agentPath[i]);
					outgoingId.Append(kMetricSeparator);
				}
			}
			else
			{
				if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
				{
					getAgent().IAgent_getModuleFeedback().debug("MapEnablingTracer: error while accessing agent name. MapTracer may not run correctly for " + mapComponent);
				}
				data.put(kShouldMapTracerRun, new com.melsabex.dotnetglue.java.lang.BooleanGlue(false));
				return;
			}
			outgoingId.Append(mapComponent);
			string uniqueCallerId = outgoingId.ToString();
			// With no cache the id still goes into the parameter map, but there is no outgoing
			// sequence id and no cached node type.
			if (cache != null)
			{
				// Stored before the node type is validated, so the id is cached even when the
				// component is not added below.
				cache.setOutgoingCallerNodeId(uniqueCallerId);
			}
			// Saved so finishTrace can read back the same name with getComponentNameAt.
			data.setComponentNameAt(mapComponent, tracerIndex);
			string nodeType = getNodeType(data);
			com.melsabex.dotnetglue.java.util.HashMapGlue @params = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			@params.put(KIntroscopeExtensionConstants.kOutgoingNode, uniqueCallerId);
			// Subclass hook runs after OutgoingNode is put and before the sequence id and nodeType
			// entries are added.
			decorateOptionalParams(@params, data);

			//also emit the outgoing sequence id
			string outgoingSeqId = fetchCurentOutgoingSeqId(cache);
			string outgoingSeqIdKey = "OutgoingSeqNo";
			// The key is left out entirely when there is no cache or the cache holds no sequence
			// id.
			if (outgoingSeqId != null)
			{
				@params.put(outgoingSeqIdKey, outgoingSeqId);
			}

			if (isNodeTypeValid(nodeType))
			{
				@params.put("nodeType", nodeType);
				IBlameStack currentStack = data.getStack(tracer, true);
				// Uses the same stack type and name that finishTrace passes to removeMapComponent,
				// keeping add and remove paired.
				tracer.addMapComponent(currentStack, BoundaryOnlyBlameStack.kStackType, mapComponent, @params);
				if (cache != null)
				{
					cache.setOutgoingCallerNodeType(nodeType);
				}
			}
			else
			{
				data.put(kShouldMapTracerRun, new com.melsabex.dotnetglue.java.lang.BooleanGlue(false));
			}
		}

		/// <summary>
		/// this method fetches a curent sequenceId and formats it into a string for easy print out </summary>
		private string fetchCurentOutgoingSeqId(com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData cache)
		{
			string result = null;
			// Returns null when either the cache or its sequence id is missing, and startTrace
			// then omits the OutgoingSeqNo entry.
			if (cache != null)
			{
				com.melsabex.introscope.spec.server.transactiontrace.SequenceId sequenceId = cache.getSeqID();
				if (sequenceId != null)
				{
					result = sequenceId.getSequenceIdOutgoingFormat();
				}
			}
			return result;
		}

		private string getMapComponent(InvocationData data)
		{
			string result = formatParameterizedName(data);
			return result;
		}
	}

}

/*
 * Holds the correlation state for calls between processes in a shared cross-process data cache
 * taken from the agent's component tracer, and converts that state to and from a comma-separated
 * wire string. initializeAgent must run first: it does the agent lookup and registers the sequence
 * id length limit property under a class lock until that setup succeeds, then binds this
 * instance's tracer, cache and logger. resolveFixedParams parses an incoming string into the
 * cache, and the get...FixedParams methods rebuild the same first six fields from it. The outgoing
 * forms cap the sequence id length, and subclasses handle the trailing optional field through
 * resolveOptionalParams.
 */
using com.melsabex.introscope.agent.blame;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.exception;
using com.melsabex.util.feedback;
using com.melsabex.util.properties.hot;
using System;


namespace com.melsabex.introscope.agent.transactiontrace
{
	
	public abstract class ABaseCorrelationId
	{
		
		private IModuleFeedbackChannel fFeedback;
		
		protected internal abstract void  resolveOptionalParams(System.String optionalParams);
		
		/// <summary>
		/// Set only after the length limit property has been registered; while it is false, every
		/// initializeAgent call repeats the agent lookup and the property creation.
		/// </summary>
		private static volatile bool sAgentInitialized = false;
		
		protected internal static GUIDGenerator globalIDGenerator;
		protected internal const System.String sequenceSeparator = ",";
		public const System.String CORRELATION_ID_KEY = "CorIDForSOAPInvocation";
		protected internal SharedCrossProcessData cache;
		protected internal ComponentTracer componentTracer;
		protected internal bool fIsDebugEnabled;
		protected internal bool fIsVerboseEnabled;
		protected internal static IAgent sAgent = null;
		
		protected internal static Module kModule = new Module("CorrelationAPI");
		
		private const System.String kSequenceIdMaxLimitCrossProcessData = "introscope.agent.crossprocess.sequenceid.maxlimit";
		private const int kDefaultSequenceIdMaxLimit = 32;
		private static SequenceIdMaxLimitCrossProcessDataProperty sSequenceIdMaxLimitCrossProcessDataProperty = null;
		
		/// <summary>
		/// Count, shared by all instances, of how often sequence id truncation has been logged;
		/// that logging stops once it reaches kSeqIdDebugLogMaxLimit (10).
		/// </summary>
		private static int sSeqIdDebugLogThreshold = 0;
		private const int kSeqIdDebugLogMaxLimit = 10;
		
		protected internal virtual void  initializeAgent()
		{
			try
			{
				lock (typeof(ABaseCorrelationId))
				{
					if (!sAgentInitialized)
					{
						sAgent = AgentShim.getAgent();
						
						sSequenceIdMaxLimitCrossProcessDataProperty = new SequenceIdMaxLimitCrossProcessDataProperty(this, sAgent);
						// Without a configuration manager the flag stays false, so a later call
						// retries; sAgent and the new property are still assigned.
						if (sAgent.IAgent_getConfigurationManager() != null)
						{
							sAgent.IAgent_getConfigurationManager().add(sSequenceIdMaxLimitCrossProcessDataProperty, true);
							sAgentInitialized = true;
						}
					}
				}
				// Runs outside the lock on every call, so each instance gets its own references
				// even when another instance did the one-time setup.
				componentTracer = sAgent.IAgent_getComponentTracer();
				cache = componentTracer.getCrossProcessDataCache();
				
				fFeedback = sAgent.IAgent_getModuleFeedback();
				fIsDebugEnabled = fFeedback.isDebugEnabled(kModule);
			}
			catch (AgentNotAvailableException ane)
			{
				// The exception is written to standard error and not rethrown, so the fields
				// assigned after the failing call keep their previous values.
				SupportClass.WriteStackTrace(ane, System.Console.Error);
			}
		}
		
		protected internal virtual void  initializeCache()
		{
			// Only a cache with no correlation id is filled: a new key from the shared GUID
			// generator, a fresh sequence id, and zeroed flags and component count.
			if (cache.getCorrelationID() == null)
			{
				cache.setCorrelationID(globalIDGenerator.generateKey(), true);
				cache.createSeqID();
				cache.setPropagationFlag(0);
				cache.setDependencyPropagationFlag(0);
				cache.setComponentCount(0);
			}
		}

		public virtual IModuleFeedbackChannel getAgentLogger()
		{
			return fFeedback;
		}
		
		public virtual void  incrementSequenceId()
		{
			// Only a returned count of 0 leads to the outgoing sequence id being requested; the
			// string it returns is not kept.
			int count = cache.incrementCorrelationCount();
			
			if (count == 0)
			{
				cache.getSeqID().getOutgoingSequenceId();
			}
		}
		
		/// <param name="override">When true always set the correlation ID (overriding existing value).
		/// 
		/// </param>
		protected internal virtual System.String resolveFixedParams(System.String initialValue, bool override_Renamed)
		{
			System.String correlationId = null;
			System.String propagationFlag = null;
			System.String dependencyPropagationFlag = null;
			System.String callerNodeId = null;
			System.String callerNodeType = null;
			System.String optionalParams = null;
			System.String seqIdNumber = null;
			
			// Fields by position are correlation id, sequence id, propagation flag, dependency
			// propagation flag, caller node id, caller node type and optional params; pieces after
			// the seventh are not read. Example: "abc,1:2,1,0,n7,3,x" sets correlation id abc and
			// sequence 1:2, and returns "x".
			System.String[] stringArr = initialValue.Split(new char[] { ',' });
			int length = stringArr.Length;
			
			// A string with fewer than seven pieces only triggers a debug message; the missing
			// trailing fields stay null and are checked below.
			if (length < 7 && fIsDebugEnabled == true)
			{
				getAgentLogger().debug(kModule, "Received an older cross process data on wire. ");
			}
			
			if (length > 0)
			{
				correlationId = stringArr[0];
			}
			if (length > 1)
			{
				seqIdNumber = stringArr[1];
			}
			if (length > 2)
			{
				propagationFlag = stringArr[2];
			}
			if (length > 3)
			{
				dependencyPropagationFlag = stringArr[3];
			}
			if (length > 4)
			{
				callerNodeId = stringArr[4];
			}
			if (length > 5)
			{
				callerNodeType = stringArr[5];
			}
			if (length > 6)
			{
				optionalParams = stringArr[6];
			}
			
			if (correlationId == null)
			{
				initializeCache();
				return optionalParams;
			}

			if (!override_Renamed)
			{
				cache.setCorrelationID(correlationId);
			}
			else
			{
				cache.overrideCorrelationId(correlationId);
			}

			// An empty or missing dependency flag leaves the cached value as it was.
			if (dependencyPropagationFlag != null && dependencyPropagationFlag.Length > 0)
			{
				cache.setDependencyPropagationFlag(IntegerGlue.parseInt(dependencyPropagationFlag));
			}

		    // Caller node id and type are passed on even when the string did not contain them.
		    cache.setIncomingCalledByNodeId(callerNodeId);
		    cache.setIncomingCalledByNodeType(callerNodeType);
			
			// Without a sequence id on the wire, a new one is created instead of continuing the
			// caller's.
			if (seqIdNumber != null && seqIdNumber.Length > 0)
			{
				cache.createSeqID(seqIdNumber);
			}
			else
			{
				cache.createSeqID();
			}
			if (propagationFlag != null)
			{
				// The same parsed value becomes both the current and the incoming propagation
				// flag.
				cache.setPropagationFlag(IntegerGlue.parseInt(propagationFlag));
				cache.setIncomingPropagationFlag(IntegerGlue.parseInt(propagationFlag));
			}
			return optionalParams;
		}
		
		public virtual int decrementCorrelationCount()
		{
			return cache.decrementCorrelationCount();
		}
		
		public virtual SequenceId getSequenceId()
		{
			return cache.getSeqID();
		}
		
		protected internal System.String getCurrentFixedParams()
		{
			System.String currentValue = null;
			sAgent.IAgent_getModuleFeedback().debug("getCurrentFixedParams :: Current SequenceId = " + cache.getSeqID().getSequenceId());
			
			// Uses the same order as the first six fields read by resolveFixedParams, so the
			// result can be parsed back; no optional params field is appended.
			currentValue = cache.getCorrelationID() + ",";
			currentValue = currentValue + cache.getSeqID().getSequenceId() + ",";
			currentValue = currentValue + cache.getPropagationFlag().ToString() + ",";
			currentValue = currentValue + cache.getDependencyPropagationFlag().ToString() + ",";
			currentValue = currentValue + cache.getOutgoingCallerNodeId() + ",";
			currentValue = currentValue + cache.getOutgoingCallerNodeType();
			return currentValue;
		}
		
		private System.String getCappedSequenceId(System.String seqId)
		{
			// The limit comes from introscope.agent.crossprocess.sequenceid.maxlimit, with a
			// default of 32; a value of 3 or less turns capping off.
			int thresholdLength = sSequenceIdMaxLimitCrossProcessDataProperty.getIntValue();
			
			System.String seqIdNum = seqId;
			
			if (thresholdLength > 3 && seqIdNum != null && seqIdNum.Length > thresholdLength)
			{
				if (fIsDebugEnabled && sSeqIdDebugLogThreshold < kSeqIdDebugLogMaxLimit)
				{
					getAgentLogger().debug(kModule, "Received an older cross process data on wire. ");
					getAgentLogger().debug(kModule, "Current SequenceId = " + seqIdNum);
					getAgentLogger().debug(kModule, "SequenceId is growing above acceptable limit. Dropping the trailing sequence numbers");
				}

				// Cuts the id to the limit, then back to the last ':' so no partial segment
				// remains. Example with a limit of 8: "1:22:333:4444" becomes "1:22:333", then
				// "1:22".
				System.String ss = seqIdNum.Substring(0,thresholdLength);
				
				seqIdNum = ss.Substring(0,ss.LastIndexOf(":"));

				if (fIsDebugEnabled && sSeqIdDebugLogThreshold < kSeqIdDebugLogMaxLimit)
				{
					getAgentLogger().debug(kModule, "Setting the SequenceId to be at the child level which satisfies the max SeqID length");
					getAgentLogger().debug(kModule, "Current SequenceID = " + seqIdNum);
					sSeqIdDebugLogThreshold++;
				}
			}
			
			return seqIdNum;
		}
		
		protected internal System.String getOutGoingFixedParams()
		{
			System.String currentValue = cache.getCorrelationID() + ",";

			// Uses the outgoing sequence id, capped; getCurrentOutGoingFixedParams differs only in
			// asking for the current outgoing sequence id.
			currentValue = currentValue + getCappedSequenceId(cache.getSeqID().getOutgoingSequenceId()) + ",";

			currentValue = currentValue + cache.getPropagationFlag().ToString() + ",";
			currentValue = currentValue + cache.getDependencyPropagationFlag().ToString() + ",";
			currentValue = currentValue + cache.getOutgoingCallerNodeId() + ",";
			currentValue = currentValue + cache.getOutgoingCallerNodeType();

			return currentValue;
		}
		
		protected internal System.String getCurrentOutGoingFixedParams()
		{
			System.String currentValue = null;
			currentValue = cache.getCorrelationID() + ",";

			currentValue = currentValue + getCappedSequenceId(cache.getSeqID().getCurrentOutgoingSequenceId()) + ",";

			currentValue = currentValue + cache.getPropagationFlag().ToString() + ",";
			currentValue = currentValue + cache.getDependencyPropagationFlag().ToString() + ",";
			currentValue = currentValue + cache.getOutgoingCallerNodeId() + ",";
			currentValue = currentValue + cache.getOutgoingCallerNodeType();
			
			return currentValue;
		}
		
		/// <summary>
		/// Sets the generator that initializeCache draws new correlation ids from.
		/// </summary>
		static ABaseCorrelationId()
		{
			globalIDGenerator = GUIDGenerator.getInstance();
		}
		
		
		/// <summary>
		/// Integer configuration property for the sequence id length limit, created and registered
		/// in initializeAgent; getIntValue unboxes its current value.
		/// </summary>
		private sealed class SequenceIdMaxLimitCrossProcessDataProperty : PositiveIntegerConfigurationProperty
		{
			public int getIntValue()
			{
				return ((IntegerGlue) getValue()).intValue();
			}
			
			internal SequenceIdMaxLimitCrossProcessDataProperty(ABaseCorrelationId enclosingInstance, IAgent agent) : base(kSequenceIdMaxLimitCrossProcessData, new IntegerGlue(kDefaultSequenceIdMaxLimit), agent.IAgent_getModuleFeedback(), agent.IAgent_getModule(), agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(ABaseCorrelationId enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private ABaseCorrelationId enclosingInstance;

			public ABaseCorrelationId Enclosing_Instance
			{
				get
				{
					return this.enclosingInstance;
				}
				
			}
		}
	}
}

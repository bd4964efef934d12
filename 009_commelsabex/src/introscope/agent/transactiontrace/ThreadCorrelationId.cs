/*
 * Sets up a thread's correlation state and produces the data sent with outgoing calls. Each
 * constructor calls initializeAgent first, then either starts a fresh cache or fills the inherited
 * cache from incoming cross-process data or an incoming string. Both outgoing methods first set
 * the propagation flag from componentTracer, take the outgoing instance and run
 * doPostCrossProcessCleanup. They then pick a sequence id by what incrementCorrelationCount
 * returns.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.isengard.util;

namespace com.melsabex.introscope.agent.transactiontrace
{
	public class ThreadCorrelationId:ABaseCorrelationId
	{
		public ThreadCorrelationId():base()
		{
			initializeAgent();
			initializeCache();
		}
		
		public ThreadCorrelationId(SharedCrossProcessData initialValue,bool override_Renamed):base()
		{
			initializeAgent();
			System.String CorrelationIDString = null;
			CorrelationIDString = initialValue.getCorrelationID();
			// With no incoming correlation ID, the cache starts fresh and no other field of
			// initialValue is read.
			if (CorrelationIDString == null)
			{
				initializeCache();
			}
			else
			{
				// override_Renamed picks overrideCorrelationId over setCorrelationID. Every later
				// step is the same in both cases.
				if (!(override_Renamed))
				{
					cache.setCorrelationID(CorrelationIDString);
				}
				else
				{
					cache.overrideCorrelationId(CorrelationIDString);
				}
				cache.setDependencyPropagationFlag(initialValue.getDependencyPropagationFlag());
				cache.setIncomingCalledByNodeId(initialValue.getOutgoingCallerNodeId());
				cache.setIncomingCalledByNodeType(initialValue.getOutgoingCallerNodeType());
				cache.createSeqID(initialValue.getSeqID().getSequenceId());
				cache.setPropagationFlag(initialValue.getPropagationFlag());
				// The single incoming propagation flag becomes both the current flag and the
				// recorded incoming one.
				cache.setIncomingPropagationFlag(initialValue.getPropagationFlag());
				cache.copyOptionalParamsIn(initialValue);
			}
		}
		public ThreadCorrelationId(SharedCrossProcessData initialValue):this(initialValue,false)
		{
		}
		public ThreadCorrelationId(System.String initialValue):this(initialValue,false)
		{
		}
		public ThreadCorrelationId(System.String initialValue,bool override_Renamed):base()
		{
			initializeAgent();
			System.String optionalParamsString = null;
			// resolveFixedParams consumes the fixed fields and returns the remaining text, which
			// is then read as the serialized optional parameters.
			optionalParamsString = resolveFixedParams(initialValue, override_Renamed);
			resolveOptionalParams(optionalParamsString);
		}


		public virtual SharedCrossProcessData getOutgoingNonSerializedCrossProcessData()
		{
			SharedCrossProcessData outgoingCorrelationId = null;
			
			outgoingCorrelationId = cache.getOutgoingNonSerializedInstance();
			cache.doPostCrossProcessCleanup();
			outgoingCorrelationId.setPropagationFlag((componentTracer.shouldCurrentTraceBePropagated())?1:0);
			
			int outGoingCorrelationCount = cache.incrementCorrelationCount();
			// A count of 0 takes a sequence id from getOutgoingSequenceId. Any other count reuses
			// getCurrentOutgoingSequenceId. Caller node id and type are copied the same way in
			// both branches.
			if (outGoingCorrelationCount == 0)
			{
				outgoingCorrelationId.createSeqID(cache.getSeqID().getOutgoingSequenceId());
				outgoingCorrelationId.setOutgoingCallerNodeId(cache.getOutgoingCallerNodeId());
				outgoingCorrelationId.setOutgoingCallerNodeType(cache.getOutgoingCallerNodeType());
			}
			else
			{
				outgoingCorrelationId.createSeqID(cache.getSeqID().getCurrentOutgoingSequenceId());
				outgoingCorrelationId.setOutgoingCallerNodeId(cache.getOutgoingCallerNodeId());
				outgoingCorrelationId.setOutgoingCallerNodeType(cache.getOutgoingCallerNodeType());
			}
			
			return outgoingCorrelationId;
		}
		
		public virtual System.String getOutgoingStringFromInstance()
		{
			System.String outgoingString = null, outgoingOptionalParamsString = null;
			
			cache.setPropagationFlag((componentTracer.shouldCurrentTraceBePropagated())?1:0);
			
			SharedCrossProcessData.SerializableSharedCrossProcessData serializableCorrelationId = cache.getOutgoingSerializableInstance();
			// Optional params are serialized only when present. On IOException the string stays
			// null.
			if (serializableCorrelationId.optionalParams.size() > 0)
			{
				try
				{
					outgoingOptionalParamsString = SerializationUtils.serializableObjectToString(serializableCorrelationId.optionalParams);
				}
				catch (System.IO.IOException)
				{
				}
			}
			
			cache.doPostCrossProcessCleanup();
			
			int outGoingCorrelationCount = cache.incrementCorrelationCount();
			if (outGoingCorrelationCount == 0)
			{
				// When the optional params string is null, C# concatenation treats it as empty, so
				// the result is the fixed params followed by a trailing comma.
				outgoingString = getOutGoingFixedParams() + "," + outgoingOptionalParamsString;
			}
			else
			{
				outgoingString = getCurrentOutGoingFixedParams() + "," + outgoingOptionalParamsString;
			}
			return outgoingString;
		}
		

		/// <summary>
		/// Deserialization failures are only printed to standard error. The map then stays null, so
		/// no optional params are copied and the cache is left as it was.
		/// </summary>
		override protected internal void resolveOptionalParams(System.String optionalParams)
		{
			HashMapGlue optionalParamsHashMap = null;
			
			try
			{
				optionalParamsHashMap = (HashMapGlue) SerializationUtils.getSerializableObjectFromString(optionalParams);
			}
			catch (System.IO.IOException e)
			{
				SupportClass.WriteStackTrace(e, System.Console.Error);
			}
			catch (System.TypeLoadException e)
			{
				SupportClass.WriteStackTrace(e, System.Console.Error);
			}
			if (optionalParamsHashMap != null)
			{
				cache.copyOptionalParamsIn(optionalParamsHashMap);
			}
		}
	}
}

/*
 * Marks each command object on which the traced method has finished, so other code can ask
 * isPrepared whether a command went through it. The mark goes into one of 32 lock-guarded shared
 * maps chosen by hash code, and into a per-thread map. isPrepared checks the thread's map first
 * and copies any hit from the shared map into it, so a command marked on one thread is found on
 * others.
 */
using System; 
using System.Runtime.CompilerServices;

using com.melsabex.introscope.agent.sqlagent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.adt;
using com.melsabex.dotnetglue.java.lang;


namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class PrepareCommandTracer : ASingleInstanceTracerFactory
	{
		public PrepareCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent,parameters,probe,sampleTracedObject)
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

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}

		/// <summary>
		/// A null invocation object is skipped; any non-null object is marked, whatever its type.
		/// </summary>
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			Object invocationObject = data.getInvocationObject();
			if(invocationObject != null)
			{
				putInMaps(invocationObject);
			}
		}

		private void putInMaps(Object command)
		{
			// bool.TrueString serves only as a non-null marker, because isPrepared tests whether a
			// value is present, not what it is.
			putInStaticMap(command, bool.TrueString);

			WeakIdentityHashMapForDotnet threadLocalMap_subject = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			threadLocalMap_subject.put(command, bool.TrueString);
		}


		private static int kMapCount = 32;
		private static int kMapBitField = kMapCount - 1;

		private static readonly WeakIdentityHashMapForDotnet[] sPreparedCommands;

		static PrepareCommandTracer()
		{
			sPreparedCommands = new WeakIdentityHashMapForDotnet[kMapCount];
			for(int i = 0; i < kMapCount; ++i)
			{
				sPreparedCommands[i] = new WeakIdentityHashMapForDotnet();
			}
		}

		private static int getIndex(Object key)
		{
			// The mask keeps the index in 0..31 even for negative hash codes; for example -1 & 31
			// = 31. kMapCount must stay a power of two for this to cover every map.
			return key.GetHashCode() & kMapBitField;
		}

		private static void putInStaticMap(Object key, Object value)
		{
			WeakIdentityHashMapForDotnet m = sPreparedCommands[getIndex(key)];
			lock(m)
			{
				m.put(key, value);
			}
		}
		
		private static Object getFromStaticMap(Object key)
		{
			WeakIdentityHashMapForDotnet m = sPreparedCommands[getIndex(key)];
			lock(m)
			{
				return m.get_Renamed(key);
			}
		}
		
		private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();
		
		class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			override protected Object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}
		}
		
		/// <summary>
		/// A miss in both maps gives null, and misses are not cached in the thread map.
		/// </summary>
		private static Object getFromMaps(Object key)
		{
			
			WeakIdentityHashMapForDotnet threadLocalMap_subject = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			Object record = threadLocalMap_subject.get_Renamed(key);
			if(record == null)
			{
				record = getFromStaticMap(key);
				if(record != null)
				{
					threadLocalMap_subject.put(key, record);
				}
			}
			return record;
		}
		
		public static bool isPrepared(Object command)
		{
			return getFromMaps(command) != null;
		}
	}
}

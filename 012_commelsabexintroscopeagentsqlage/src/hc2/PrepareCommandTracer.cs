using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using System.Data;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    /// <summary>
    /// This tracer is used to make sure that we keep an individual bounding BE
    /// for the results sent to the database (the setting from the config flag) as well
    /// as track whether or not an IDbCommand is prepared.
    /// </summary>
    public sealed class PrepareCommandTracer : ASingleInstanceTracerFactory
    {
        // Must be a power of 2.
        private static int kMapCount = 32;
        /// <summary>
        /// Mask that picks one of the kMapCount striped maps; it only works as a modulo because
        /// kMapCount is a power of two.
        /// </summary>
        private static int kMapBitField = kMapCount - 1;

        private static readonly WeakIdentityHashMapForDotnet[] sPreparedCommands;

        /// <summary>
        /// Per-thread cache of prepared commands, checked before the locked static maps.
        /// </summary>
        private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

        static PrepareCommandTracer()
        {
            // Build the array of hashmaps to be a little less contentious.
            sPreparedCommands = new WeakIdentityHashMapForDotnet[kMapCount];
            for (int i = 0; i < kMapCount; i++)
            {
                sPreparedCommands[i] = new WeakIdentityHashMapForDotnet();
            }
        }

        /// <summary>
        /// Construct a PrepareCommandTracer.
        /// </summary>
        public PrepareCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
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
            // nothing here
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            object command = data.getInvocationObject();
            if (command != null)
            {
                putInMaps(command);
            }
        }

        /// <summary>
        /// Marks a command as prepared once Prepare finishes, so executes on any thread can see it.
        /// </summary>
        private void putInMaps(object command)
        {
            // putInMap needs to be called first as when one thread asks if the command
            // is prepared, it checks the ThreadMap first, then the static.  So if we do the
            // Thread map first, this thread will know that it prepared it, but the 2nd thread
            // won't necessarily (in the .NET world anyway because the command is in the thread
            // that called prepare).
            putInStaticMap(command, bool.TrueString);

            WeakIdentityHashMapForDotnet preparedCommands = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
            preparedCommands.put(command, bool.TrueString);
        }

        private static int getIndex(object key)
        {
            // Note that if I used the IdentityHashMap here, this bit twiddling hack would be unnecessary.
            // Some access to the Identity hashCode will need to be exposed in .NORT.
            return key.GetHashCode() & kMapBitField;
        }

        private static void putInStaticMap(object key, object value)
        {
            WeakIdentityHashMapForDotnet map = sPreparedCommands[getIndex(key)];

            // Synchronize on the map for thou shalt not access without synchronization
            lock (map)
            {
                map.put(key, value);
            }
        }

        private static object getFromStaticMap(object key)
        {
            WeakIdentityHashMapForDotnet map = sPreparedCommands[getIndex(key)];

            // Synchronize on the map for thou shalt not access without synchronization
            lock (map)
            {
                return map.get(key);
            }
        }

        /// <summary>
        /// A hit in the static map is copied into this thread's map, so later checks on this thread
        /// skip the lock.
        /// </summary>
        private static object getFromMaps(object key)
        {
            WeakIdentityHashMapForDotnet preparedCommands = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();

            object ret = preparedCommands.get(key);
            if (ret == null)
            {
                ret = getFromStaticMap(key);

                // if we found one in the static map, store it in the thread local map...
                if (ret != null)
                {
                    preparedCommands.put(key, ret);
                }
            }

            return ret;
        }

        /// <summary>
        /// Only presence matters; the stored value is always bool.TrueString.
        /// </summary>
        public static bool isPrepared(object command)
        {
            return getFromMaps(command) != null;
        }

        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            protected override object initialValue()
            {
                return new WeakIdentityHashMapForDotnet();
            }
        }
    }
}

/*
 * Records which command objects have passed through the traced call, so that isPrepared can later
 * tell prepared commands from dynamic ones. ITracer_finishTrace stores the invocation object in
 * two places: one of 32 static map stripes, each locked on its own, and the calling thread's map
 * from threadLocalMap. isPrepared checks the thread map first and falls back to the static stripe.
 * A stripe hit is copied into the thread map, so later checks for that command on the same thread
 * take no lock.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.lang;


namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class PrepareCommandTracer : ASingleInstanceTracerFactory
    {
        /// <summary>
        /// kMapCount must stay equal to kMapBitField + 1, with kMapBitField one less than a power
        /// of two, so that masking a hash always gives a valid stripe index.
        /// </summary>
        private static int kMapCount = 32;
        private static int kMapBitField = 31;

        private static readonly WeakIdentityHashMap[] sPreparedCommands;

        private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            protected override System.Object initialValue()
            {
                return new WeakIdentityHashMap();
            }
        }

        public PrepareCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        { }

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
            //nothing to do.
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            System.Object command = data.getInvocationObject();
            if (command != null)
            { //not null
                putInMaps(command);
            }
        }
        private void putInMaps(object command)
        {
            // Any non-null value marks presence; isPrepared only tests for null, so the content of
            // TrueString is never read.
            putInStaticMap(command, System.Boolean.TrueString);
            WeakIdentityHashMap map = (WeakIdentityHashMap)threadLocalMap.getValue();
            map.put(command, System.Boolean.TrueString);
        }
        private static int getIndex(object key)
        {
            // Masking keeps only the low five bits, so the index is 0 to 31 even for negative
            // hashes: a hash of 70 gives 6, and -1 gives 31.
            return key.GetHashCode() & kMapBitField;
        }

        private static void putInStaticMap(object key, object value)
        {
            WeakIdentityHashMap map = (WeakIdentityHashMap)sPreparedCommands[getIndex(key)];
            // Each stripe is locked separately, so threads whose commands hash to different
            // stripes do not wait on each other; the thread map is read and written without any
            // lock.
            lock (map)
            {
                map.put(key, value);
            }
        }
        private static object getFromStaticMap(object key)
        {
            WeakIdentityHashMap map = sPreparedCommands[getIndex(key)];
            lock (map)
            {
                return map.get_Renamed(key);
            }
        }

        private static object getFromMaps(object key)
        {
            WeakIdentityHashMap map = (WeakIdentityHashMap)threadLocalMap.getValue();
            object value = map.get_Renamed(key);
            if (value == null)
            {
                value = getFromStaticMap(key);
                if (value != null)
                {
                    // Copying a static hit into the thread map lets the next lookup of this
                    // command on the same thread skip the stripe lock.
                    map.put(key, value);
                }
            }
            return value;
        }

        /// <summary>
        /// Returns false for a command that ITracer_finishTrace has not recorded on any thread.
        /// </summary>
        public static bool isPrepared(object command)
        {
            return (getFromMaps(command) != null);
        }

        static PrepareCommandTracer()
        {
            //Create the maps:
            sPreparedCommands = new WeakIdentityHashMap[kMapCount];
            // Every stripe is filled in the static constructor, so getIndex never lands on a null
            // entry.
            for (int i = 0; i < kMapCount; i++)
            {
                sPreparedCommands[i] = new WeakIdentityHashMap();
            }
        }
    }
}

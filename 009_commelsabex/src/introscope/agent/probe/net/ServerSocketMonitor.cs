/*
 * Meters a listening server socket identified only by its port. The constructor builds an "Accepts
 * Per Interval" counter under the resource name that calculateResourceName produces, and
 * eventAccept adds one incident per accepted connection when shouldMeter allows it. The monitor
 * passes no host, names no backend resource, leaves the blame stack unannotated and never adds to
 * the application map.
 */
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server;

namespace com.melsabex.introscope.agent.probe.net
{
    public sealed class ServerSocketMonitor : SocketMonitor
    {
        private ILongIntervalCounterDataAccumulator fAcceptsPerInterval;

        public ServerSocketMonitor(int port)
            : base(null, port)
        {
            var factory = getDataAccumulatorFactory();
            fAcceptsPerInterval = createAcceptsPerIntervalAccumulator(factory);
        }

        /// <summary>
        /// The host is ignored. For port 8080 the name is Sockets, Server and "Port 8080" joined by
        /// the resource separator.
        /// </summary>
        protected internal override string calculateResourceName(string host, int port)
        {
            return "Sockets" + KESESpecifierConstants.kResourceSeparatorString +
                   "Server" + KESESpecifierConstants.kResourceSeparatorString +
                   "Port " + port;
        }

        /// <summary>
        /// Returns null when there is no factory. eventAccept then hands that null accumulator to
        /// shouldMeter.
        /// </summary>
        private ILongIntervalCounterDataAccumulator createAcceptsPerIntervalAccumulator(DataAccumulatorFactory factory)
        {
            if (factory != null)
            {
                return
                    factory.safeGetLongIntervalCounterDataAccumulator(getResourceName() +
                                                                      KESESpecifierConstants.kMetricSeparatorString +
                                                                      "Accepts Per Interval");
            }
            return null;
        }

        public void eventAccept()
        {
            if (shouldMeter(fAcceptsPerInterval))
            {
                fAcceptsPerInterval.ILongIntervalCounterDataAccumulator_addSingleIncident();
            }
        }

        protected internal override void delegateAnnotateBlameStack(object key,
            LazyMetricNameProvider lazyMetricNameProvider,
            InvocationData data, bool alsoDoAppMap)
        {
        }

        protected internal override string getBackendResource()
        {
            return null;
        }

        protected internal override bool shouldAddToMap()
        {
            return false;
        }
    }
}

using System;
using System.Data;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;
using com.melsabex.util.properties.hot;
using com.melsabex.util.feedback;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.sqlagent
{
  /// <summary>
  /// Tracer factory that records each connection object once per metric name and lets a shared
  /// heartbeat behavior report how many are still alive.
  /// </summary>
  public sealed class ConnectionNoticer : ASingleInstanceTracerFactory
  {
    static ConnectionNoticer()
    {
      AnonymousClassThreadLocal local;
      // Each thread gets its own one-element counter, so nesting depth is tracked per call stack
      // without locking.
      reentrancyMonitor = (local = new AnonymousClassThreadLocal());
    }

    private class AnonymousClassThreadLocal : ThreadLocalGlue
    {
      override protected System.Object initialValue()
      {
        // A one-element array is used so the depth can be changed in place through the reference
        // that getValue returns.
        return new int[1];
      }
      public AnonymousClassThreadLocal()
      {
      }
    }
  
    public ConnectionNoticer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
    {
      addBehaviorIfNecessary(agent);
    }

    /// <summary>
    /// Only the first factory instance creates the counting behavior and registers it with the
    /// heartbeat; later instances reuse it.
    /// </summary>
    private static void  addBehaviorIfNecessary(IAgent agent)
    {
      // Locking on the type makes the null check and the registration atomic, so two factories
      // built at the same time cannot register two behaviors.
      lock (typeof(ConnectionNoticer))
      {
		if (sConnectionCountingBehavior == null)
        {
			sConnectionCountingBehavior = new ConnectionCountingBehavior(agent);
			// The behavior runs on the agent's default harvest period, so connection counts are
			// refreshed once per harvest.
			agent.IAgent_getCommonHeartbeat().addBehavior(sConnectionCountingBehavior, "SQL Agent connection count metric", true, (System.Int64) KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis, true);
        }
      }
    }

    public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
    {
      return ReentrancyLevel.kNone;
    }
    
    public override bool ITracerFactory_isShutoff()
    {
      return false;
    }

    public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      // Start and finish must stay paired, or the per-thread depth drifts and connections stop
      // being noticed on that thread.
      int[] i = (int[]) reentrancyMonitor.getValue();
      i[0]++;
    }
    
    public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      int[] i = (int[]) reentrancyMonitor.getValue();
      i[0]--;

      //  We do this so as to not notice the same connection more than once in a single
      //  stack.  Assumption:  There can only be a single Connection instance during
      //      a single stack of JDBC Driver calls.  The stack starts with a call to connect.
      //      If connect calls open then we cannot get in here w/o i == 0.  If connect calls
      //      newConnection then i == 1 and we cannot get in here at all.  If connect calls
      //      newConnection and newConnection calls inheritable methods then i must be == 2
      //      and we cannot get in here.  This way we only notice the active Connection at 
      //      any time...even though a JDBC driver may pass the Connection around as a method
      //      parameter.

      if (i[0] == 0)
      {
        // Only the outermost traced call, where depth is back to zero, reaches this point.
        object invocationObject = data.getInvocationObject();

        if (invocationObject != null)
          noticeConnection(data, invocationObject);
      }

    }
    
    private void  noticeConnection(InvocationData data, object o)
    {
      if (o == null)
        return ;

      //  This case happens when some client class hides behind the java.sql.Connection interface.
      
      if (!(o is IDbConnection))
      {
        // An object that is not an IDbConnection is reported through an assertion and then ignored
        // instead of being counted.
        Assertion.melsabexAssert("expected a Connection");
        return ;
      }

      doNoticeConnection(data, (IDbConnection) o);
    }

    private void  doNoticeConnection(InvocationData data, IDbConnection c)
    {
      //  We use the same conventions that the sql-metric generator uses.
      //  At the time this code was written, the argument to connect methods
      //  was always the JDBC URL.  There may be a better way to get to the
      //  JDBC URL:

      //  Get the metric hierarchy name.  This name is derived from the
      //  arguments to the traced method.  In this case, the argument will be
      //  a JDBC URL.

      string metricName = formatParameterizedName(data);

      // Names that contain the unknown-database marker are never counted, so a connection whose
      // target cannot be resolved adds no metric.
      if (metricName.IndexOf("Unknown Database") == - 1)
        sConnectionCountingBehavior.noticeNewConnection(metricName, c);
    }
    
    private static ThreadLocalGlue reentrancyMonitor;
    private static ConnectionCountingBehavior sConnectionCountingBehavior = null;
    
    /// <summary>
    /// Holds the live connections for one metric name in a weak map, so connections that have been
    /// garbage-collected fall out of the count without being removed explicitly.
    /// </summary>
    private sealed class ConnectionHolder : System.Object
    {
      internal ConnectionHolder(IAgent agent, string metricName) : base()
      {
        fConnectionCount = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(metricName);
        // The map is synchronized because connections are added from application threads while the
        // heartbeat reads its size.
        fConnectionsSet = CollectionsGlue.synchronizedMap(new WeakHashMapGlue());
      }

      internal void  addConnection(IDbConnection c)
      {
        // The value is a placeholder; only the key matters, and adding the same connection twice
        // leaves the size unchanged.
        fConnectionsSet.put(c, BooleanGlue.kTrue);
      }

      internal void  updateValue()
      {
        // The counter is set to the number of connections still reachable at harvest, so it can go
        // down as well as up.
        fConnectionCount.IIntegerCounterDataAccumulator_setValue(fConnectionsSet.size());
      }

      private IIntegerFluctuatingCounterDataAccumulator fConnectionCount;
      private MapGlue fConnectionsSet;
    }
    
    /// <summary>
    /// Heartbeat task that pushes the current connection count of every database to its
    /// accumulator.
    /// </summary>
    private sealed class ConnectionCountingBehavior : ITimestampedRunnable
    {
      internal ConnectionCountingBehavior(IAgent agent) : base()
      {
        fAgent = agent;
      }

      internal void  noticeNewConnection(string metricName, IDbConnection connection)
      {
        ConnectionHolder c;

        // Lookup and insert happen under one lock, so two threads cannot create separate holders
        // for the same metric name.
        lock (sConnections)
        {
          c = (ConnectionHolder) sConnections.getValue(metricName);

          if (c == null)
          {
            c = new ConnectionHolder(fAgent, metricName);
            sConnections.put(metricName, c);
          }
        }

        // The connection is added outside the map lock; the holder's own synchronized map protects
        // this step.
        c.addConnection(connection);
      }

      public void  ITimestampedRunnable_execute(System.Int64 nowInMillis)
      {
        updateConnectionCounts();
      }
      
      private void  updateConnectionCounts()
      {
        ConnectionHolder[] counters = null;

        // The holders are copied under the lock and updated outside it, so new connections are not
        // blocked while the counters are being set.
        lock (sConnections)
          counters = (ConnectionHolder[]) (System.Object[]) sConnections.values().toArray(new ConnectionHolder[sConnections.size()]);

        for (int i = 0; i < counters.Length; i++)
          counters[i].updateValue();
      }
      
      private static readonly MapGlue sConnections = new HashMapGlue();
      private IAgent fAgent;
    }
  }
}

using System;
using System.Data;
using System.Reflection;

using IAgent = com.melsabex.introscope.agent.IAgent;
using IntroscopeConstants = com.melsabex.introscope.api.IntroscopeConstants;
using AgentMetricPath = com.melsabex.introscope.agent.stat.AgentMetricPath;
using AttributeListing = com.melsabex.util.properties.AttributeListing;
using ASingleInstanceTracerFactory = com.melsabex.introscope.agent.trace.ASingleInstanceTracerFactory;
using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
using Module = com.melsabex.util.feedback.Module;
using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
using ReentrancyLevel = com.melsabex.introscope.agent.trace.ReentrancyLevel;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
using CollectionsGlue = com.melsabex.dotnetglue.java.util.CollectionsGlue;
using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
using WeakHashMapGlue = com.melsabex.dotnetglue.java.util.WeakHashMapGlue;
using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
using IIntegerFluctuatingCounterDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator;
using IIntegerCounterDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator;
using KIntroscopeConstants = com.melsabex.introscope.spec.server.KIntroscopeConstants_Fields;
using ITimestampedRunnable = com.melsabex.util.heartbeat.ITimestampedRunnable;
using Assertion = com.melsabex.wilyassert.Assertion;

namespace com.melsabex.introscope.agent.sqlagent
{
	/// <summary> The noticer (watcher) which creates tracers around the connection creation/closing point. The connection
	/// counter metrics also get reported from this noticer.
	/// 
	/// </summary>
	public sealed class ConnectionNoticer : ASingleInstanceTracerFactory
	{
		/// <summary>
		/// Holds a one-element int array per thread; the element counts how deeply this thread is
		/// inside traced connection calls.
		/// </summary>
		private static readonly ThreadLocalGlue reentrancyMonitor = new AnonymousClassThreadLocal(); // String[] - reentrancy help
		private static ConnectionNoticer.ConnectionCountingBehavior sConnectionCountingBehavior; // Instance of the Behavior for counting connections

		/// <summary>
		/// Runs from every constructor; the lock on the type makes sure only one counting behavior
		/// is created and registered with the heartbeat, however many noticers get built.
		/// </summary>
		private static void  addBehaviorIfNecessary(IAgent agent)
		{
			lock (typeof(ConnectionNoticer))
			{
				if (sConnectionCountingBehavior == null)
				{
					sConnectionCountingBehavior = new ConnectionCountingBehavior(agent);
					agent.IAgent_getCommonHeartbeat().addBehavior(sConnectionCountingBehavior, "SQL Agent connection count metric", true, KIntroscopeConstants.kAgentDefaultHarvestingPeriodInMillis, true);
				}
			}
		}

		/// <summary> Create a new ConnectionNoticer</summary>
		public ConnectionNoticer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{
			// Add behavior if necessary to report connection count
			addBehaviorIfNecessary(agent);
		}

		/// <summary> This method is a do nothing method in this implementation. Ensures that reentrancy never happens.
		/// Should be over-written for modifed behavior.
		/// </summary>
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		/// <summary> Implement the interface method used to indicate if the metric is shutoffed.</summary>
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		/// <summary> Invoked before the trace gets invoked.</summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// Increment the counter - just increment to help with reentrancy
			int[] monitor = (int[]) reentrancyMonitor.getValue();
			// Only increments here; the decision to record waits until the outermost call
			// finishes, so nested connection calls on the same thread are counted once.
			monitor[0]++;
		}

		/// <summary> Invoked after the trace has gone through. Records the connection
		/// if this is the outermost element in a reentracy situation.
		/// </summary>
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// Decrement the counter
			int[] monitor = (int[]) reentrancyMonitor.getValue();
			// Every start must be paired with a finish, or the depth never drops back to zero and
			// this thread stops recording connections.
			monitor[0]--;

			// Exit if potential reentry
			if (monitor[0] != 0)
			{
				// A non-zero depth means an outer traced call on this thread is still running;
				// that outer call records the connection when it finishes.
				return ;
			}

			// Record the connection for counting later
			Object o = data.getInvocationObject();
			if (o != null)
			{
				noticeConnection(data, o);
			}
		}

		// private methods

		private void  noticeConnection(InvocationData data, Object o)
		{
			if (o == null)
			{
				return ;
			}
			// Only IDbConnection instances are counted; any other invocation object raises the
			// assertion and is dropped.
			if (!(o is IDbConnection))
			{
				// Shouldnt occur, its because I have missed a Driver
				// Assert
				Assertion.melsabexAssert("expected a Connection");
				return ;
			}
			else
			{
				doNoticeConnection(data, (IDbConnection) o);
			}
		}

		private void  doNoticeConnection(InvocationData data, IDbConnection c)
		{
			// Only count actual SQL (do not count transaction info or metadata info).
			String metricName = formatParameterizedName(data);
			// Names that contain the unknown-database marker are never counted, so connections
			// with no resolved database get no count metric.
			if (metricName.IndexOf(KSQLMetricNameConstants.kUnknownDatabaseString) == - 1)
			{
				// The static behavior is non-null here, since the constructor creates it before
				// any trace can reach this call.
				sConnectionCountingBehavior.noticeNewConnection(metricName, c);
			}
		}

		/// <summary>
		/// Supplies a fresh zeroed counter per thread, so the first start on a thread begins at
		/// depth 0.
		/// </summary>
		private sealed class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override Object initialValue()
			{
				return new int[1];
			}
		}

		// Connection Holder

		private sealed class ConnectionHolder
		{
			internal ConnectionHolder(IAgent agent, String metricName)
			{
				fConnectionCount = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(metricName);
				// Weak keys let closed and collected connections fall out of the map, so the
				// reported size tracks connections still alive; the synchronized wrapper covers
				// adds from many threads alongside reads from the heartbeat.
				fConnectionsSet = CollectionsGlue.synchronizedMap(new WeakHashMapGlue());
			}

			/// <summary>
			/// Adding the same connection again overwrites its entry, so duplicates count once.
			/// </summary>
			public void  addConnection(IDbConnection c)
			{
				// Overwrite the value each time. Would rather have a WeakSet, but unfortunately, we have to emulate one with a map
				fConnectionsSet.put(c, BooleanGlue.kTrue);
			}

			/// <summary>
			/// Reports the current number of live connections as an absolute value instead of
			/// adding to the previous count.
			/// </summary>
			public void  updateValue()
			{
				// Cast is safe as this is only a temporary class, used during creation
				((IIntegerCounterDataAccumulator) fConnectionCount).IIntegerCounterDataAccumulator_setValue(fConnectionsSet.size());
			}

			private IIntegerFluctuatingCounterDataAccumulator fConnectionCount;
			private MapGlue fConnectionsSet;
		}

		// Connection counting Behavior

		private sealed class ConnectionCountingBehavior : ITimestampedRunnable
		{
			private IAgent fAgent;

			internal ConnectionCountingBehavior(IAgent agent)
			{
				fAgent = agent;
			}

			/// <summary>
			/// Holders are created lazily, one per metric name; the lock keeps two threads from
			/// creating competing holders for the same name.
			/// </summary>
			public void  noticeNewConnection(String metricName, IDbConnection connection)
			{
				ConnectionHolder ch;
				lock (sConnections)
				{
					ch = (ConnectionHolder) sConnections.getValue(metricName);
					if (ch == null)
					{
						ch = new ConnectionHolder(fAgent, metricName);
						sConnections.put(metricName, ch);
					}
				}

				// Runs outside the outer lock because the holder's map is already synchronized.
				ch.addConnection(connection);
			}

			public void  ITimestampedRunnable_execute(long nowInMillis)
			{
				updateConnectionCounts();
			}

			// Update the counts
			private void  updateConnectionCounts()
			{
				// Cludgy hack - Java::synchronized { .. } returning
				// manipulates return per method, so it is not possible to
				// mimic directly from Java to .NET.
				ConnectionHolder[] holders = null;
				// Copies the holders to an array under the lock, then updates values after
				// releasing it, so heartbeat work does not block threads noticing new connections.
				lock (sConnections)
				{
					// Get values out of the list. We need them formatted properly, while not synchronized
					CollectionGlue list = sConnections.values();
					Object[] dummyArray = new ConnectionHolder[sConnections.size()];

					// Cast is safe by virtue of how the collection is created
					holders = ((ConnectionHolder[]) list.toArray(dummyArray));
				}
				for (int i = 0; i < holders.Length; i++)
				{
					holders[i].updateValue();
				}
			}

			/// <summary>
			/// Static, so every noticer shares the same per-database holders.
			/// </summary>
			private static readonly MapGlue sConnections = new HashMapGlue();
		}
	}
}

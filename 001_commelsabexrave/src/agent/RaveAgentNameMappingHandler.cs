/*
 * Publishes a mapping string built from the rave agent name through a string metric, using a
 * repeating heartbeat behavior that restarts whenever the Introscope agent is renamed. The
 * constructor registers the handler as a name-change listener, and each rename bumps a request id
 * and adds the behavior if none is running. Each run of the behavior increments its own counter
 * and sends "raveAgentName|reqId|counter". A stop request only removes the behavior when it
 * carries the current request id, so stops for earlier renames are ignored. All state changes take
 * the lock on the handler instance.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.rave.agent.api;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.rave.agent
{

	internal class RaveAgentNameMappingHandler : INameChangeListener
	{
		private const long MAPPING_NOTIF_PERIOD = 15000L;
		private const string AGENT_MAPPING_BEHAVIOR_NAME = "Rave agent id mapping notification";
		private int agentNameMappingNotifReqId;
		private IntervalHeartbeat heartbeat;
		private IAgent agent;
		private string raveAgentName;
		private IRegisteredBehavior agentNameMappingNotifBehav;
		private IModuleFeedbackChannel feedback;
		internal RaveAgentNameMappingHandler(IAgent agent, IntervalHeartbeat heartbeat, IModuleFeedbackChannel feedback, string raveAgentName)
		{
lock (this)
{
    agentNameMappingNotifReqId = 0;
    this.heartbeat = heartbeat;
    this.agent = agent;
    this.feedback = feedback;
    this.raveAgentName = raveAgentName;
    // Registering here means every later rename restarts the notification cycle; destroy removes
    // the listener and any running behavior.
    agent.IAgent_addNameChangeListener(this);
}
		}

		/// <summary> This method is called whenever the agent name changes.
		/// </summary>
		/// <param name="newName">The new agent name.
		/// </param>
		public virtual void INameChangeListener_nameChanged(string newName)
		{
lock (this)
{
    feedback.debug("Introscope agent name changed to: " + newName);
    startAgentNameMappingNotification();
}
		}

		internal virtual void  destroy()
		{
lock (this)
{
    // Removing the listener before the behavior means a rename arriving later cannot add a new
    // behavior after destroy.
    agent.IAgent_removeNameChangeListener(this);
    if (agentNameMappingNotifBehav != null)
    {
        heartbeat.removeBehavior(agentNameMappingNotifBehav);
        agentNameMappingNotifBehav = null;
    }
}
		}

		internal virtual void  startAgentNameMappingNotification()
		{
lock (this)
{
    // The request id wraps from Int32.MaxValue to 0 instead of overflowing; for example, 5 becomes
    // 6. A running behavior is kept, so only the id in later values changes.
    agentNameMappingNotifReqId = (agentNameMappingNotifReqId == System.Int32.MaxValue)?0:++agentNameMappingNotifReqId;
    if (agentNameMappingNotifBehav == null)
    {
        agentNameMappingNotifBehav = heartbeat.addBehavior(createAgentNameMappingNotifBehav(), AGENT_MAPPING_BEHAVIOR_NAME, true, MAPPING_NOTIF_PERIOD, true);
    }
}
		}

		internal virtual void  stopAgentNameMappingNotification(int reqId)
		{
lock (this)
{
    if (agentNameMappingNotifBehav != null)
    {
        // A stale id, for example 3 when a later rename made it 4, leaves the behavior running so
        // the newer mapping keeps being sent.
        if (agentNameMappingNotifReqId == reqId)
        {
            heartbeat.removeBehavior(agentNameMappingNotifBehav);
            agentNameMappingNotifBehav = null;
        }
        else
        {
            feedback.info("Ignoring request to stop ChangeDetector id notif svc. [" + reqId + "/" + agentNameMappingNotifReqId + "]");
        }
    }
    else
    {
        feedback.info("Ignoring request to stop ChangeDetector id notif svc, as this is not running!");
    }
}
		}
		private void  sendMetricValue(int counter)
		{
lock (this)
{
    IStringEveryEventDataAccumulator accAgentId;
    try
    {
        accAgentId = agent.IAgent_getDataAccumulatorFactory().getStringEveryEventDataAccumulator(IRaveAgentServerConstants_Fields.METRIC_NAME);
        // For a name "A", request id 2 and counter 7, the value sent is "A|2|7". Only the two
        // exception types below are caught and logged.
        accAgentId.IStringEveryEventDataAccumulator_addString(raveAgentName + "|" + agentNameMappingNotifReqId + "|" + counter);
    }
    catch (BadlyFormedNameException e)
    {
        feedback.error("Failed sending metric with rave agent Id.", e);
    }
    catch (ConflictingTypesException e)
    {
        feedback.error("Failed sending metric with rave agent Id.", e);
    }
}
		}

		private ITimestampedRunnable createAgentNameMappingNotifBehav()
		{
			return new AnonymousClassITimestampedRunnable(this);
		}

		private class AnonymousClassITimestampedRunnable : ITimestampedRunnable
		{
			public AnonymousClassITimestampedRunnable(RaveAgentNameMappingHandler enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(RaveAgentNameMappingHandler enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private RaveAgentNameMappingHandler enclosingInstance;
			public RaveAgentNameMappingHandler Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private int counter;
			public virtual void  ITimestampedRunnable_execute(long nowInMillis)
			{
				// The counter starts at 0, so the first value sent is 1. The modulo turns
				// Int32.MaxValue into 0 without overflowing. Renames do not reset it, because the
				// behavior is reused.
				counter = (counter + 1) % int.MaxValue;
				Enclosing_Instance.sendMetricValue(counter);
			}
		}
	}
}

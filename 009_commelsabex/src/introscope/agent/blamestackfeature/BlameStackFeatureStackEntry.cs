/*
 * One reusable frame of a blame stack: a component name, its start time and optional parameter
 * sources. When a snapshot is built, the frame is turned into a transaction component record. The
 * stack calls init on push and reset after pop, so each entry object serves many frames.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.clock;

namespace com.melsabex.introscope.agent.blamestackfeature
{
	public class BlameStackFeatureStackEntry
	{
		private string component;
		private IComponentParameterCallback callback;
		private ParameterGatheringCallback paramCallback;
		private long startTime;

		public BlameStackFeatureStackEntry()
		{
			reset();
		}

		public virtual void init(string component)
		{
			this.component = component;
			startTime = MasterClock.currentTimeMillis();
		}

		public virtual void reset()
		{
			component = null;
			callback = null;
			paramCallback = null;
			// -1 marks a slot that holds no frame.
			startTime = -1;
		}

		/// <summary>
		/// Duration is now minus start; for example, start 1000 and now 1250 give 250. With no
		/// parameter source the record carries no map. Otherwise the given map, or a new one, is
		/// filled first by the callback and then by the gathered name-value pairs.
		/// </summary>
		public virtual TransactionComponentData createComponentEventData(long nowRoughly, HashMapGlue extraParams, TransactionComponentData[] kids)
		{
			long duration = nowRoughly - getStartTime();
			if (callback == null && extraParams == null && paramCallback == null)
			{
				return new TransactionComponentData(getComponent(), getStartTime(), duration, kids);
			}
			// A given map is filled in place, so the caller's map also gains these parameters.
			HashMapGlue paramsMap = (extraParams == null) ? new HashMapGlue(5) : extraParams;

			if (callback != null)
			{
				callback.IComponentParameterCallback_addParameters(paramsMap);
			}
			if (paramCallback != null)
			{
				paramCallback.IComponentParameterCallback_addParameters(paramsMap);
			}
			return new TransactionComponentData(getComponent(),
												getStartTime(),
												duration,
												paramsMap,
												kids);
		}

		public virtual string getComponent()
		{
			return component;
		}

		public virtual long getStartTime()
		{
			return startTime;
		}

		public virtual void decorate(string paramName, string paramValue)
		{
			if (paramCallback == null)
			{
				paramCallback = new ParameterGatheringCallback();
			}
			paramCallback.addParameter(paramName, paramValue);
		}

		/// <summary>
		/// A second callback is chained with the first rather than replacing it, so every
		/// registered callback adds its parameters.
		/// </summary>
		public virtual void decorate(IComponentParameterCallback newCallback)
		{
			if (callback == null)
			{
				callback = newCallback;
			}
			else
			{
				callback = new CompoundComponentParameterCallback(callback, newCallback);
			}
		}

		public virtual void dump()
		{
			try
			{
				AgentShim.getAgent().IAgent_getModuleFeedback().info("\tstack frame: " + component);
			}
			catch (AgentNotAvailableException e)
			{
				AgentShim.handleError("The unthinkable has happened", e);
			}
		}

		public override string ToString()
		{
			string toReturn = component + "@" + startTime;
			return toReturn;
		}
	}
}

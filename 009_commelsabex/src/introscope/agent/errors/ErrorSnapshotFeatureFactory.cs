using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.blamestackfeature;

namespace com.melsabex.introscope.agent.errors
{
	/// <summary>
	/// Gives each blame stack an ErrorSnapshotFeature, and lets the error tracers reach the one
	/// of the current thread. Blame stacks belong to one thread and get their features on it, so
	/// the feature made last on a thread is that thread's. setAgent registers the factory with
	/// the blame stack features, with a throttle of introscope.agent.errorsnapshots.throttle
	/// (default 10) snapshots per period.
	/// </summary>
	public class ErrorSnapshotFeatureFactory : IBlameStackFeatureFactory
	{
		private const string kThrottleKey = "introscope.agent.errorsnapshots.throttle";
		private const int kDefaultThrottle = 10;

		private static IAgent sAgent;
		private static ErrorSnapshotFeatureFactory sInstance;
		private static readonly ThreadLocalGlue sThreadFeature = new ThreadLocalGlue();

		private readonly Throttle fThrottle;

		private ErrorSnapshotFeatureFactory(Throttle throttle)
		{
			fThrottle = throttle;
		}

		/// <summary>
		/// Registers the factory once, for the agent given first.
		/// </summary>
		public static void setAgent(IAgent agent)
		{
			lock (typeof(ErrorSnapshotFeatureFactory))
			{
				if (sInstance != null)
				{
					return;
				}
				sAgent = agent;
				int throttle = agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kThrottleKey, kDefaultThrottle, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
				sInstance = new ErrorSnapshotFeatureFactory(new Throttle(agent.IAgent_getCommonHeartbeat(), agent.IAgent_getModuleFeedback(), throttle));
				agent.getBlameStackFeatureAdministrator().addFeatureFactory(sInstance);
			}
		}

		public virtual IBlameStackFeature newFeature(BlameStackFeatureBlameStack stack)
		{
			ErrorSnapshotFeature feature = new ErrorSnapshotFeature(fThrottle, stack, sAgent.IAgent_getComponentTracer());
			sThreadFeature.setValue(feature);
			return feature;
		}

		/// <summary>
		/// Hands the error to the current thread's feature; false when the thread has none, or
		/// the feature does not take it (no traced frame, or already seen).
		/// </summary>
		public static bool flagErrorInManagedApplication(string errorMessage)
		{
			return getCurrentFeature().flagErrorInManagedApplication(errorMessage);
		}

		private static IErrorSnapshotFeature getCurrentFeature()
		{
			IErrorSnapshotFeature feature = (IErrorSnapshotFeature) sThreadFeature.getValue();
			return feature == null ? NullErrorSnapshotFeature.INSTANCE : feature;
		}
	}
}

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.blamestackfeature;

namespace com.melsabex.introscope.agent.probe.net
{
	/// <summary>
	/// Hands every blame stack of a thread the thread's one default backend feature, which notes
	/// the backend (socket host and port) that the current blame frame touched.
	/// </summary>
	public class DefaultBackendFeatureFactory : IBlameStackFeatureFactory
	{
		private static readonly ThreadLocalGlue sFeatureLocal = new FeatureThreadLocal();

		public virtual IBlameStackFeature newFeature(BlameStackFeatureBlameStack stack)
		{
			return getFeatureForCurrentThread();
		}

		public static IDefaultBackendFeature getFeatureForCurrentThread()
		{
			return (IDefaultBackendFeature) sFeatureLocal.getValue();
		}

		private sealed class FeatureThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new DefaultBackendFeature();
			}
		}

		/// <summary>
		/// The backend of the most recent blame frame: set when a socket monitor reports the
		/// frame's backend, cleared when a new frame is pushed, kept over the pop of the frame so
		/// that the features called after it on that pop still see it.
		/// </summary>
		private sealed class DefaultBackendFeature : NullBlameStackFeature, IDefaultBackendFeature
		{
			private bool fTouched;
			private string fHost;
			private int fPort;

			public void setDefaultBackend(string defaultBackendMetricName, string hostName, int port)
			{
				fHost = hostName;
				fPort = port;
				fTouched = true;
			}

			public bool backendWasTouchedInMostRecentBlameFrame()
			{
				return fTouched;
			}

			public string getHost()
			{
				return fHost;
			}

			public int getPort()
			{
				return fPort;
			}

			public override void onBeforePush(BlameStackFeatureStackEntry entry)
			{
				fTouched = false;
			}

			public override void tearDown()
			{
				fTouched = false;
			}

			public override void reset()
			{
				fTouched = false;
			}
		}
	}
}

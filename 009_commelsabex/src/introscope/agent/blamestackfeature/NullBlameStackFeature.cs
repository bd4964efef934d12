/*
 * Implements every blame-stack feature callback as a no-op, so a stack holding this feature
 * behaves as if it had no features.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.blamestackfeature
{
	public class NullBlameStackFeature : IBlameStackFeature
	{
		#region IBlameStackFeature implementation

		public virtual void onAfterPop(BlameStackFeatureStackEntry poppedEntry, BlameStackFeatureStackEntry newTopEntry)
		{
		}

		public virtual void onBeforePush(BlameStackFeatureStackEntry entry)
		{
		}

		public virtual void reset()
		{
		}

		public virtual void setEndBoundary(string component)
		{
		}

		public virtual void setFrontBoundary(string component)
		{
		}

		public virtual void tearDown()
		{
		}
		#endregion
	}
}

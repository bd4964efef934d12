/*
 * Creates one StallFeature per blame stack, all sharing a threshold converted from seconds to
 * milliseconds at construction; 30 seconds becomes 30000.
 */
using com.melsabex.introscope.agent.blamestackfeature;
namespace com.melsabex.introscope.agent.stalls
{
	public class StallFeatureFactory : IBlameStackFeatureFactory
	{
		private long stallThresholdInMillis;

		public StallFeatureFactory(long stallThresholdInSecs)
		{
			this.stallThresholdInMillis = stallThresholdInSecs * 1000L;
		}

		public virtual IBlameStackFeature newFeature(BlameStackFeatureBlameStack stack)
		{
			StallFeature stallFeature = new StallFeature(stallThresholdInMillis, stack);
			return stallFeature;
		}
	}

}

/*
 * Allocator that builds a BasicBlameStack for each request, using the feature factories held by
 * the administrator passed at construction.
 */
namespace com.melsabex.introscope.agent.blame
{
	using BlameStackFeatureBlameStackAllocator = com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureBlameStackAllocator;
    using IBlameStackFeatureAdministrator = com.melsabex.introscope.agent.blamestackfeature.IBlameStackFeatureAdministrator;
    using BlameStackSnapshotPolicy = com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy;

    public class BasicBlameStackAllocator:BlameStackFeatureBlameStackAllocator, IBlameStackAllocator
	{
        public BasicBlameStackAllocator(IBlameStackFeatureAdministrator featureAdministrator):base(featureAdministrator)
		{
		}
		
		public override IBlameStack allocateBlameStack(BlameStackSnapshotPolicy policy)
		{
			// featureService comes from the base allocator. The factory list is fetched again on
			// each call, and every call returns a new stack.
			return new BasicBlameStack(policy, featureService.getFeatureFactories());
		}
	}
}

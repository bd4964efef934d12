/*
 * Allocator whose stacks are boundary-tracking blame stacks wrapped for duplicate handling, built
 * from the feature factories held by the administrator passed at construction.
 */
namespace com.melsabex.introscope.agent.blame
{
    using BlameStackFeatureBlameStackAllocator = com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureBlameStackAllocator;
    using IBlameStackFeatureAdministrator = com.melsabex.introscope.agent.blamestackfeature.IBlameStackFeatureAdministrator;
    using BlameStackSnapshotPolicy = com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy;

    public class BoundaryBlameStackAllocator : BlameStackFeatureBlameStackAllocator, IBlameStackAllocator
	{
		
        public BoundaryBlameStackAllocator(IBlameStackFeatureAdministrator featureService):base(featureService)
		{
		}
		
		public override IBlameStack allocateBlameStack(BlameStackSnapshotPolicy policy)
		{
            // Every call builds a new BoundaryBlameStack, which reads the calling thread's
            // boundary helper, and wraps it in DuplicateHandlingBlameStack.
            IBlameStack returnValue=new DuplicateHandlingBlameStack(new BoundaryBlameStack(featureService.getFeatureFactories()));
            return returnValue;
		}
	}
}

using System;

namespace com.melsabex.introscope.agent.blame
{
    
    using BlameStackFeatureBlameStack = com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureBlameStack;
    using BlameStackSnapshotPolicy = com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy;
    using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
    using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
    using IEventReceiver = com.melsabex.introscope.agent.blamestackfeature.IEventReceiver;
    
    public sealed class BasicBlameStack:BlameStackFeatureBlameStack, IBlameStack
	{
        public BasicBlameStack(BlameStackSnapshotPolicy snapshotPolicy, ListGlue featureFactories):base(featureFactories)
		{
		}
		
        public BasicBlameStack(BlameStackSnapshotPolicy snapshotPolicy, ListGlue featureFactories, IEventReceiver eventReceiver):base(featureFactories, eventReceiver)
		{
		}
		
		/// <summary>
		/// Example with A pushed and then B, so B is the entry at getStackDepth(): asking for B
		/// gives a snapshot of A, and asking for C gives a snapshot of B. An empty stack, or a
		/// single entry that matches the request, gives the empty snapshot.
		/// </summary>
		public override BlameStackSnapshot IBlameStack_getSnapshot(String component)
		{
			lock (getLock())
			{
				BlameStackSnapshot returnValue = BlameStackSnapshot.kEmptyBlameStackSnapshot;
				
				if (!IBlameStack_isEmpty())
				{
					String topmostComponent = getComponentAt(getStackDepth());
					if (topmostComponent.Equals(component))
					{
						int nextComponentIndex = getStackDepth() - 1;
						if (nextComponentIndex >= 0)
						{
							returnValue = BlameStackSnapshot.getBlameStackSnapshot(getComponentAt(nextComponentIndex));
						}
					}
					else
					{
						returnValue = BlameStackSnapshot.getBlameStackSnapshot(topmostComponent);
					}
				}
				return returnValue;
			}
		}
		
		/// <summary>
		/// No default backend is ever recorded here, so this is null for every call.
		/// </summary>
		public override String[] getDefaultBackendData()
		{
			return null;
		}
		
		/// <summary>
		/// Does nothing, which is why getDefaultBackendData stays null and
		/// getDefaultBackendSnapshot stays empty.
		/// </summary>
		public override void  setDefaultBackendComponent(String componentToReplace, String backendComponent)
		{
		}
		
		public override BlameStackSnapshot getDefaultBackendSnapshot()
		{
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}
		
		public override void  endBoundaryPopped(String component)
		{
		}
		
		public override void  frontBoundaryPopped(String component)
		{
		}
		
		public void  addMapComponent(String component)
		{
		}
	}
}

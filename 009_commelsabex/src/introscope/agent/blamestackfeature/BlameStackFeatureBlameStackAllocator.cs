/*
 * Builds a new blame stack for each request from the feature administrator's current factory list
 * and wraps it in DuplicateHandlingBlameStack. As a feature change listener, it passes each
 * feature-list change on to its single allocator change listener.
 */
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.stat.blame;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.blamestackfeature
{
	public class BlameStackFeatureBlameStackAllocator : IBlameStackAllocator, IFeatureChangeListener
	{
		protected internal IBlameStackFeatureAdministrator featureService;
		private IAllocatorChangeListener listener;

		public BlameStackFeatureBlameStackAllocator(IBlameStackFeatureAdministrator featureService)
		{
			this.featureService = featureService;
			listener = null;
		}

		public virtual IBlameStack allocateBlameStack(BlameStackSnapshotPolicy policy)
		{
			// Features are fixed when the stack is built, so stacks allocated before a
			// feature-list change keep their old features.
			IBlameStack stack = new DuplicateHandlingBlameStack(new BlameStackFeatureBlameStack(featureService.getFeatureFactories()));

			return stack;
		}

		public virtual void addAllocatorChangeListener(IAllocatorChangeListener listener)
		{
			// Only one listener is supported; a second registration is reported through the
			// assertion.
			lock (this)
			{
				if (this.listener != null)
				{
					Assertion.melsabexFail("Error: only one listener currently supported");
				}
				this.listener = listener;
			}
		}

		public virtual void featureListChanged(IBlameStackFeatureAdministrator featureService)
		{
			lock (this)
			{
				if (listener != null)
				{
					listener.allocatorChanged(this);
				}
			}
		}
	}
}

/*
 * A repository that can also produce a new shared element instance.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IInstanceFactoryRepository : IRepository
	{
		ISharedElement getSharedElementInstance();
	}
}

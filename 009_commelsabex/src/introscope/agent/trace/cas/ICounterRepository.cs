/*
 * A repository whose counters can be raised or lowered, with each change given a time.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
   public interface ICounterRepository : IInstanceFactoryRepository
	{
		void increase(long time);
		void decrease(long time);
	}
}

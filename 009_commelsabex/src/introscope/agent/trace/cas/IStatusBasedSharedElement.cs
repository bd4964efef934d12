/*
 * A shared element that carries clean, dirty and read status marks.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
   public interface IStatusBasedSharedElement : ISharedElement
	{
		void markClean();
		
		bool markDirty();
		
		bool markRead();
		
		void forceDirty();
		
		bool isRead();
	}
}

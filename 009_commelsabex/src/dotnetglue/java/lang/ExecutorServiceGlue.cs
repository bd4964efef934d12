/*
 * Both methods return immediately; execute neither runs nor keeps the given task.
 */
namespace com.melsabex.dotnetglue.java.lang
{
	public class ExecutorServiceGlue
	{
        public void execute(FutureTaskGlue<object> futureTask)
        {
        }

        public void shutdownNow()
        {
        }
    }
}

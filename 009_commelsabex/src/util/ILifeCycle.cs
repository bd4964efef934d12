/*
 * Declares start and stop, plus queries for each lifecycle state: starting, started, running,
 * stopping, stopped and failed.
 */
namespace com.melsabex.util
{
    public interface ILifeCycle 
    {
        void start();

        void stop();

        bool isRunning();

        bool isStarted();

        bool isStarting();

        bool isStopping();

        bool isStopped();

        bool isFailed();
    }
}

/*
 * Declares a pluggable blame-stack feature with a hook before each push and one after each pop,
 * which receives the popped and new top entries, plus boundary setters, reset and teardown.
 */
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.blamestackfeature
{
    public interface IBlameStackFeature
    {
        void onBeforePush(BlameStackFeatureStackEntry entry);
        void onAfterPop(BlameStackFeatureStackEntry poppedEntry, BlameStackFeatureStackEntry newTopEntry);
        void tearDown();
        void setFrontBoundary(string component);
        void setEndBoundary(string component);
        void reset();
    }
}

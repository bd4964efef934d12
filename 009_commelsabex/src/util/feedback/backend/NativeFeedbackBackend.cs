/*
 * The static accessor hands out the log4net backend; the abstract class with its protected
 * constructor serves only subclasses.
 */
using com.melsabex.util.feedback.backend.log4net;

namespace com.melsabex.util.feedback.backend
{
    public abstract class NativeFeedbackBackend
    {
        public static IFeedbackBackend getNativeFeedbackBackend()
        {
            return Log4NetBackend.getLog4NetBackend();
        }

        protected NativeFeedbackBackend()
        {
        }
    }
}

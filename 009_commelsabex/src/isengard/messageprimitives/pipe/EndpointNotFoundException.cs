/*
 * Signals that a pipe endpoint could not be reached, or that a callback was already closed when a
 * connector was attached.
 */
namespace com.melsabex.isengard.messageprimitives.pipe
{
    public class EndpointNotFoundException:IsengardException
	{
        public EndpointNotFoundException()
        {
        }

        private const long serialVersionUID = -8492916860395047656;
    }
}

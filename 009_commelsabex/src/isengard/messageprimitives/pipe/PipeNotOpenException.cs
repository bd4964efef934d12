/*
 * Raised when a call goes through a pipe endpoint that is not open.
 */
namespace com.melsabex.isengard.messageprimitives.pipe
{
    public class PipeNotOpenException:ConnectionException
	{
        public PipeNotOpenException()
        {
        }
        private const long serialVersionUID = -7587663826623647057;
    }
}

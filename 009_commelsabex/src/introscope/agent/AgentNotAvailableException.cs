/*
 * Exception with an optional message and no behaviour of its own beyond the two constructors.
 */
namespace com.melsabex.introscope.agent
{
    public sealed class AgentNotAvailableException : System.Exception
    {
        private const long serialVersionUID = 6374630696467251123L;

        public AgentNotAvailableException()
        {
        }
        
        public AgentNotAvailableException(System.String message)
            : base(message)
        {
        }
    }
}

/*
 * IOException subtype with no state of its own, built with or without a message.
 */
using System.IO;

namespace com.melsabex.isengard.postofficehub.auth
{
    public class AgentConnectedToMomException : IOException
    {
        private const long serialVersionUID = 5876116527755018258L;

        public AgentConnectedToMomException() : base()
        {
        }
        public AgentConnectedToMomException(string message) : base(message)
        {
        }
    }
}

/*
 * Declares one handler that receives XML content as a single string.
 */
namespace com.melsabex.introscope.agent.epa
{
    public interface IXMLHandler
    {
        void handleData(string content);
    }
}

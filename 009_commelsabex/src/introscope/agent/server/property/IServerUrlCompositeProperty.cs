/*
 * Composite property that gives host, port and socket factory as strings, with hasValue.
 */
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.server.property
{
    public interface IServerUrlCompositeProperty : ICompositeProperty
{
		string getHost();
		string getPort();
		string getSocketFactory();
		bool hasValue();
	}

	
}

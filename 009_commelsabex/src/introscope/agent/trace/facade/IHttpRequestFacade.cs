/*
 * A facade over an HTTP request that exposes the protocol, host, port, path and query, along with
 * the application and physical application paths.
 */
namespace com.melsabex.introscope.agent.trace.facade
{
	public interface IHttpRequestFacade : IFrameworkFacade
	{
		string Protocol
		{
			get;
		}

		string Host
		{
			get;
		}

		int Port
		{
			get;
		}

		string Path
		{
			get;
		}

		string ApplicationPath
		{
			get;
		}

		string PhysicalApplicationPath
		{
			get;
		}

		string Query
		{
			get;
		}


	}
}

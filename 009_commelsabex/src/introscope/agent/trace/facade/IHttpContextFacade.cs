/*
 * A facade over an HTTP context that gives its request facade and the machine name.
 */
namespace com.melsabex.introscope.agent.trace.facade
{


	public interface IHttpContextFacade : IFrameworkFacade
	{
		IHttpRequestFacade Request
		{
			get;
		}

		string MachineName
		{
			get;
		}
	}
}

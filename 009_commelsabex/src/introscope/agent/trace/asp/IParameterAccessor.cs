/*
 * Declares a parameter name getter and a reader that takes the parameter from an
 * IHttpContextWrapper.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
    interface IParameterAccessor
	{
		string IParameterAcessor_getParameterName();

		string IParameterAccessor_accessParameter(IHttpContextWrapper context);
	}
}

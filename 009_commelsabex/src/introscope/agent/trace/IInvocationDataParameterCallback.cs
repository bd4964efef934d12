/*
 * Declares one callback that receives InvocationData and a MapGlue of parameters.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace
{
    public interface IInvocationDataParameterCallback
    {
        void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters);
    }
}

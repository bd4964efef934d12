/*
 * Declares one callback that receives an IStackElement together with a MapGlue parameter map.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.correlation
{
    public interface ICrossProcessCallback
    {
        void IInvocationDataParameterCallback_addParameters(IStackElement data, MapGlue parameters);
    }
}

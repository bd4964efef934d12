/*
 * Callback handed a MapGlue to which it adds component parameters.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.blame
{
    public interface IComponentParameterCallback
    {
        void IComponentParameterCallback_addParameters(MapGlue parameters);
    }
}

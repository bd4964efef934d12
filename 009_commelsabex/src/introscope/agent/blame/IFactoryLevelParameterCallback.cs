/*
 * Same shape as the component parameter callback, but for factory-level parameters.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.blame
{
    public interface IFactoryLevelParameterCallback
    {
        void IFactoryLevelParameterCallback_addParameters(MapGlue parameters);
    }
}

/*
 * Provides one shared callback that adds no parameters, for places that need a callback object but
 * have nothing to put into the map.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
namespace com.melsabex.introscope.agent.blame
{
	public struct IComponentParameterCallback_Fields
	{
        public static readonly IComponentParameterCallback kNullCallback = new AnonymousClassIComponentParameterCallback();
	}

    public class AnonymousClassIComponentParameterCallback : IComponentParameterCallback
    {
        public virtual void IComponentParameterCallback_addParameters(MapGlue parameters)
        {
            //Do nothing -- no parameters specified
        }
    }
}

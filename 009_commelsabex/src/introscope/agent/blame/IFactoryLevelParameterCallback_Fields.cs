/*
 * Provides one shared factory-level callback whose addParameters leaves the given map untouched,
 * for places that need a callback object but have no parameters to supply.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
namespace com.melsabex.introscope.agent.blame
{
	public struct IFactoryLevelParameterCallback_Fields
	{
	    public static readonly IFactoryLevelParameterCallback kNullCalback = new AnonymousClassIFactoryLevelParameterCallback();
	}

    public class AnonymousClassIFactoryLevelParameterCallback : IFactoryLevelParameterCallback
    {
        public virtual void IFactoryLevelParameterCallback_addParameters(MapGlue parameters)
        {
            //Do nothing -- no parameters specified
        }
    }
}

/*
 * Collects name and value pairs in advance and copies all of them into whatever map is passed to
 * the callback.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.blame
{
	public class ParameterGatheringCallback : IComponentParameterCallback
	{
	    private readonly MapGlue fParms;

        public ParameterGatheringCallback()
		{
            fParms = new HashMapGlue(3);
		}

        public virtual void addParameter(string name, string value)
		{
			fParms.put(name, value);
		}

        /// <summary>
        /// fParms is never cleared, so each call copies the same pairs again.
        /// </summary>
        public virtual void IComponentParameterCallback_addParameters(MapGlue parameters)
		{
			parameters.putAll(fParms);
		}
	}
}

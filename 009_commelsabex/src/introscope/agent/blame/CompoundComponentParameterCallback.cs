
/*
 * Combines two parameter callbacks into one that runs the first and then the second against the
 * same map.
 */
using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;

namespace com.melsabex.introscope.agent.blame
{
	public class CompoundComponentParameterCallback : IComponentParameterCallback
	{
		private IComponentParameterCallback fFirst;
		private IComponentParameterCallback fSecond;

		public CompoundComponentParameterCallback(IComponentParameterCallback first, IComponentParameterCallback second)
		{
			this.fFirst = first;
			this.fSecond = second;
		}

        public virtual void IComponentParameterCallback_addParameters(MapGlue parameters)
		{
			// Null callbacks and references to this object are skipped, which guards against the
			// compound calling itself.
			if (fFirst != null && fFirst != this)
				fFirst.IComponentParameterCallback_addParameters(parameters);
			if (fSecond != null && fSecond != this)
				fSecond.IComponentParameterCallback_addParameters(parameters);
		}
	}
}

/*
 * Gives the blame stack one DecoratorBackendFeature per thread. The thread-local builds a feature
 * on a thread's first lookup, and newFeature ignores the stack it is passed. As a result, every
 * stack on one thread shares a single feature and its set of tracked backends.
 */
namespace com.melsabex.introscope.agent.servletheaderdecorator
{
	
	public class DecoratorBackendFeatureFactory : com.melsabex.introscope.agent.blamestackfeature.IBlameStackFeatureFactory
	{
	
		public virtual com.melsabex.introscope.agent.blamestackfeature.IBlameStackFeature newFeature(com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureBlameStack stack)
		{
			return getFeatureForCurrentThread();
		}
		
		private static com.melsabex.dotnetglue.java.lang.ThreadLocalGlue featureLocal;
		
		public static DecoratorBackendFeature getFeatureForCurrentThread()
		{
			return (DecoratorBackendFeature) featureLocal.getValue();
		}
		
		static DecoratorBackendFeatureFactory()
		{
			featureLocal = new AnonymousClassThreadLocal();
		}
		
		internal class AnonymousClassThreadLocal:com.melsabex.dotnetglue.java.lang.ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new DecoratorBackendFeature();
			}
		}
	}	/* DecoratorBackendFeatureFactory */
}

/*
 * Singleton feature administrator that keeps no factories: additions, removals and listeners are
 * ignored, and the factory list is always the shared empty list. Stacks allocated through it
 * therefore get no features.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.blamestackfeature
{
	public class NullBlameStackFeatureAdministrator : IBlameStackFeatureAdministrator
	{
		public static readonly NullBlameStackFeatureAdministrator INSTANCE = new NullBlameStackFeatureAdministrator();

		private NullBlameStackFeatureAdministrator()
		{
		}

		public virtual void addFeatureFactory(IBlameStackFeatureFactory featureFactory)
		{
		}

		public virtual void removeFeatureFactory(IBlameStackFeatureFactory featureFactory)
		{
		}

		public virtual ListGlue getFeatureFactories()
		{
			return CollectionsGlue.EMPTY_LIST;
		}

		public virtual void addFeatureChangeListener(IFeatureChangeListener listener)
		{
		}
	}
}

/*
 * Static registry of ILegacyFeature objects, keyed by each feature's own key and held in a
 * concurrent map. Registering a feature under a key that is already in use replaces the earlier
 * feature, and deregistering removes whatever feature currently holds that key.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.introscope.agent
{
	public class CommonFeatureHelper
	{
		static readonly ConcurrentHashMap featureRepository = new ConcurrentHashMap();

		private CommonFeatureHelper()
		{
		}

		public static void  deRegisterFeature(ILegacyFeature feature)
		{
			featureRepository.remove(feature.getFeatureKey());
		}

		public static void  registerFeature(ILegacyFeature feature)
		{
			featureRepository.put(feature.getFeatureKey(), feature);
		}

		public static ILegacyFeature getFeature(System.String featureKey)
		{
			return (ILegacyFeature)featureRepository.get_Renamed(featureKey);
		}
	}
}

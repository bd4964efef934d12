/*
 * Holds feature factories, returned as a list, and accepts change listeners that receive this
 * administrator when notified.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.blamestackfeature
{
    public interface IBlameStackFeatureAdministrator
    {
        void addFeatureFactory(IBlameStackFeatureFactory featureFactory);
        void removeFeatureFactory(IBlameStackFeatureFactory featureFactory);
        ListGlue getFeatureFactories();
        void addFeatureChangeListener(IFeatureChangeListener listener);
    }
}

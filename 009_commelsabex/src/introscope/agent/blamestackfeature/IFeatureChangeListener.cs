/*
 * Called when the feature list changes, with the administrator passed in.
 */
namespace com.melsabex.introscope.agent.blamestackfeature
{
    public interface IFeatureChangeListener
    {
        void featureListChanged(IBlameStackFeatureAdministrator featureService);
    }
}

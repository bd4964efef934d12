/*
 * Declares a feature identified by the string key it returns.
 */
namespace com.melsabex.introscope.agent
{
    public interface ILegacyFeature
    {
        string getFeatureKey();
    }

}

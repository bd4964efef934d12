/*
 * Creates one feature for a given feature-capable blame stack.
 */
namespace com.melsabex.introscope.agent.blamestackfeature
{
    public interface IBlameStackFeatureFactory
    {
        IBlameStackFeature newFeature(BlameStackFeatureBlameStack stack);
    }
}

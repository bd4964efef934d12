/*
 * Feature that also sets a component's int metric propagate flag.
 */
namespace com.melsabex.introscope.agent.blamestackfeature
{
    public interface IBoundaryBlameStackFeature : IBlameStackFeature
    {
        void setComponentMetricPropagateFlag(string component, int flag);
    }
}

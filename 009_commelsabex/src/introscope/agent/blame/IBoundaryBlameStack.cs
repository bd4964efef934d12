/*
 * Sets an int propagate flag for the metrics of a named component.
 */
namespace com.melsabex.introscope.agent.blame
{
    public interface IBoundaryBlameStack
    {
        void setComponentMetricPropagateFlag(string component, int flag);
    }
}

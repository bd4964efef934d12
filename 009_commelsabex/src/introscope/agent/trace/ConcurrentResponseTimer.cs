/*
 * A ResponseTimer whose constructor forwards every argument to the base and adds true as the extra
 * flag; it adds no behaviour of its own.
 */
namespace com.melsabex.introscope.agent.trace
{
    public sealed class ConcurrentResponseTimer : ResponseTimer
    {
        public ConcurrentResponseTimer(IAgent agent, com.melsabex.util.properties.AttributeListing parameters,
            ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject,
            true)
        {
        } //ConcurrentResponseTimer
    } //ConcurrentResponseTimer
}

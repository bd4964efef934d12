/*
 * Tracer factory that works on the transaction-trace correlation id around each traced call. On
 * start it builds a CorrelationId and asks for the outgoing id stripped for a header. On finish it
 * calls decrementCorrelationCount on a new CorrelationId. It never reports itself as shut off and
 * uses instance-level reentrancy.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.MVC
{
  public class ComponentIdCorrelationTracer : ASingleInstanceTracerFactory
  {
    private IAgent fAgent;
    private IModuleFeedbackChannel fLogger;
    private readonly Module kModule = new Module("ComponentIdCorrelationTracer");

    public ComponentIdCorrelationTracer(IAgent agent,
      AttributeListing parameters,
      ProbeIdentification probe,
      object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
    {
      fAgent = agent;
      // Messages sent through fLogger are tagged with kModule by the wrapper.
      fLogger = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), kModule);
    }

    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
      var affinityId = new transactiontrace.CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
    }

    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
      var value = new transactiontrace.CorrelationId().decrementCorrelationCount();
    }

    public override bool ITracerFactory_isShutoff()
    {
      return false;
    }

    public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
    {
      return ReentrancyLevel.kInstance;
    }

  }
}

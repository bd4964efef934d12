namespace com.melsabex.introscope.agent.trace.common
{

    /// <summary> Implementation of behavior: A tracer that has startTrace and FinishTrace method.
    /// 
    /// </summary>		
    public interface ICommonTracer
    {

        /// <summary>Method to monitor invocation 
        /// 
        /// </summary>
        void ICommonTracer_startTrace(ICallData callData, ITraceMessage m);
             

        /// <summary>Method to monitor completion of behavior
        /// 
        /// </summary>  
        void ICommonTracer_finishTrace(ICallData callData, ITraceMessage m);
            
    }
}

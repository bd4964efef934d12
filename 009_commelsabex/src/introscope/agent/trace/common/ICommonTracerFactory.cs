using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.common
{

    /// <summary> Implementation of monitored behavior: A factory of tracers  of for a
    /// particular tracer type should implement this interface.
    /// 
    /// </summary>		
    public interface ICommonTracerFactory
    {

        /// <summary> allocateTracer() looks for an availabe tracer of the particular tracerIndex (typically but not necessarily
        /// named tracer).  If there is none, allocateTracer creates one and adds it to the pool.
        /// 
        /// If the factory has tracers injected into it, this is equivalent to removeTracer(i).
        /// </summary>
        /// <param name="tracerIndex">
        /// </param>
        ICommonTracer ICommonTracerFactory_allocateTracer(int tracerIndex, ITraceMessage message);

        /// <summary> To release a tracer of a particular class.
        /// 
        /// If the factory instead has tracers injected into it, this is equivalent to removeTracer(i).
        /// </summary>
        /// <param name="tracerIndex">
        /// <param name="tracer">
        /// </param>
        void ICommonTracerFactory_releaseTracer(int tracerIndex, ICommonTracer tracer);

            
        /// <summary>  Interface for managing the value of named tracer parameters, specified by the
        /// tracer fields "param0", param1", ...  
        /// 
        /// Immediately after the getInstance() method is called, the factory shall call this method
        /// with the attribute value of the "param" field.
        /// </summary>

        AttributeListing ICommonTracerFactory_Parameters
        {
            // Tracer factories get these parameters right after getInstance is called.
            get;
            set;
        }
    }
}

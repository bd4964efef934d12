namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Builds and pools tracers and describes how they are invoked.
    /// </summary>
    public interface ITracerFactory
    {
        /// <summary>to determine the tracer version. Currently, tracer version is either 0, or 1 or 2.
        /// If the version is 0 (when this method is not implemented), the mechanism to invoke the ITracer methods falls back to the version 0 definition.
        /// if the version is 1 or 2, The version 1 assumes <tt>startTrace(InvocationData data) also assumes <tt> finishTrace() methods in ITracer interface. Likewise version 2 takes tracerIndex as first agument.
        /// <p>
        /// </summary>
        int ITracerFactory_getVersion();

        /// <summary> to determine the reentrancy level. The reentracy level:
        /// NoneReentrant: The agent ignores the reentrant calls on the current thread.
        /// MethodReentrant: Each thread can be reentrant in the same tracer. Likewise probe, component, or group level
        /// </summary>
        ReentrancyLevel ITracerFactory_getReentrancyLevel();

        /// <summary> Determines whether this tracer factory is shutoff</summary>
        /// <returns> whether this tracer factory is shutoff:
        /// <p>
        /// true - this tracer factory has been shutoff
        /// </returns>
        bool ITracerFactory_isShutoff();

        /// <summary> Allocate a tracer instance from the tracer pool</summary>
        /// <returns> a tracer instance in int, which would be used to calculate the pool bucket in which to put the tracer
        /// </returns>
        ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data);

        /// <summary> release a tracer instance from the tracer pool</summary>
        /// <returns> a tracer instance in int, which would be used to calculate the pool bucket in which to put the tracer
        /// </returns>
        void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer);

        /// <summary>Add the given {@link MetricNameFormatListener} to the list of listeners that listen to each generated metric name
        /// during traced by this tracer</summary>
        /// <param name="metricNameFormatListener"> MetricNameFormatListener that listens generated metric names
        /// </param>
        void ITracerFactory_addMetricNameFormatListener(IMetricNameFormatListener metricNameFormatListener);

        /// <summary>
        /// Allow a tracer to request the value of a particular tracer argument.
        /// </summary>
        /// <param name="key">Key, agent property name.</param>
        /// <returns>Value, agent property value.</returns>
        string getParameter(string key);

        /// <summary>
        /// Implement in order to define the legacyComponentIndex used by the StackElement.
        /// </summary>
        /// <returns>agent component (component index in legacy model).</returns>
        int getAgentComponent();
    }
}

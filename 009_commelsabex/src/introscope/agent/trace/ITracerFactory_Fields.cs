using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.util.text;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace
{
    // Names of tracer parameters and tracer data values understood by the tracer factories.
	public struct ITracerFactory_Fields
	{
        /// <summary>
        ///  the name of a tracer parameter that identifies the metric name given to any tracers created by a tracer factory
        /// </summary>
        public static readonly string kNameKey = "name";

        /// <summary>
        /// the name of a tracer parameter that identifies the reporting threshold for a number of trace start/finish tracer types             
        /// </summary>
        public static readonly string kThresholdKey = "threshold";

        /// <summary>
        /// the kind of tracer created should be reentrant     
        /// </summary>
        public static readonly string kReentrancyKey = "reentrancy";

        /// <summary>
        /// the name of a tracer data value that identifies an instance level of reentrancy 
        /// </summary>
        public static readonly string kReentrancyInstanceValue = "instance";

        /// <summary>
        /// the name of a tracer data value that identifies a method name level of reentrancy   
        /// </summary>
        public static readonly string kReentrancyMethodNameValue = "methodname";

        /// <summary>
        /// the name of a tracer parameter that identifies a pair of tracer methods that will alter the name reported by a tracer
        /// </summary>
        public static readonly string kNameFormatterKey = "nameformatter";

        /// <summary>
        /// the name of a tracer parameter whose value overrides the default record blame trace parameter  
        /// </summary>
        public static readonly string kUseBlameKey = "useblame";

        /// <summary>
        /// the name of a tracer parameter that determines which method invocations a tracer should act on   
        /// </summary>
        public static readonly string kResultFilterKey = "resultfilter";

        /// <summary>
        /// the name of a tracer data value that identifies normal method return 
        /// </summary>
        public static readonly string kResultFilterNormalCompletionValue = "normalcompletion";

        /// <summary>
        ///the name of a tracer data value that identifies an abnormal method return
        /// </summary>
        public static readonly string kResultFilterThrownExceptionValue = "thrownexception";

        /// <summary>
        /// the name of a tracer parameter that determines how much something is incremented by a tracer 
        /// </summary>
        public static readonly string kDeltaKey = "delta";

        /// <summary>
        /// the name of a tracer parameter that is added to the exclude own time aggregator
        /// for the tracer type  
        /// </summary>
        public static readonly string kOwnMetricKey = "ownmetric";        
	}
}

/*
 * Defines a stack element and a nested virtual stack that implements the tracer,
 * cache-provider-factory and harvest-callback interfaces. Their members answer with fixed
 * defaults: null objects, a zero invocation id, false flags and empty void bodies. No state is
 * kept between calls, so push, peek, pop and tearDown can run in any order without affecting one
 * another. The static getExceptionElement is the one member that chains calls: it reads the
 * thread-local stack and asks it for its exception element.
 */
using System;
using System.Runtime.CompilerServices;
using com.melsabex.introscope.agent.trace.cas;


namespace com.melsabex.introscope.agent.trace.intelligent
{
    /// <summary>
    /// Has no instance fields, only the static fMaxExceptionsCollected; its accessors report an
    /// element with no children, id 0 and no exception.
    /// </summary>
    public class HighPerformanceIntelligenceStackElement
    {
        /**
        * Used to get the top element of the stack.
        */
        public IStackElement getLastChild()
        { return null; }

        /**
        * Never call this method because its not wired
        */
        public int getInvocationId()
        {
            // The id is 0 for every element, so it cannot tell invocations apart.
            return 0;

        }

        /**
        * Never call this method because its not wired
        */
        public Boolean hasInvocationThrownException()
        {
            return false;
        }

        /**
         * Never call this method because its not wired
        */
        public Exception getException()
        {
            // Agrees with hasInvocationThrownException returning false: no exception is reported.
            return null;
        }


        /// <summary>
        /// Static and public, so one value is shared by every element and can be written by any
        /// code that sees this type.
        /// </summary>
        static public int fMaxExceptionsCollected;


        /// <summary>
        /// Sealed and holds no fields; each interface it implements is satisfied by methods that
        /// return defaults.
        /// </summary>
        public sealed class HighPerformanceIntelligenceStackElementVirtualStack : ITransactionCacheProviderFactory, IIntelligentInstrumentationMethodTracer, IMethodTracer, ICallbackOnStartHarvestTransaction
    {


        public ITransactionCacheProvider getProvider()
        {
                // Consumers of the factory get null for every request.
                return null;
        }


  
        public static HighPerformanceIntelligenceStackElementVirtualStack getThreadLocal()
            {
                // Returns null rather than a per-thread instance; the static getExceptionElement
                // below starts from this call.
                return null;
            }
    

        /**
     * 
     * @see com.melsabex.introscope.agent.trace.WeavingTimeMethodTracerStackStruct#push
     */
        public static IStackElement push(InvocationData stackElement)
            {
                // The element passed in is not stored, so a later peek or pop still returns null.
                return null;
                
            }



            /*
            * Static method to call to harvest transaction.
            */

            public static Boolean harvestTransaction(IStackElement stckElement, ICallbackOnStartHarvestTransaction callback, Boolean isNormalOrPassedErrorFilter)
            {
                // Returns false for every element, callback and filter flag, and the callback is
                // never invoked.
                return false;

            }

            /**
         * 
         * @see com.melsabex.introscope.agent.trace.WeavingTimeMethodTracerStackStruct#tearDown
         */
            public static void tearDown()
            {

            }

            /**
         * 
         * @see com.melsabex.introscope.agent.trace.WeavingTimeMethodTracerStackStruct#peek
         */
            public static IStackElement peek()
            {
                return null;
            }

            /**
         * 
         * @see com.melsabex.introscope.agent.trace.WeavingTimeMethodTracerStackStruct#pop
         */
            public static HighPerformanceIntelligenceStackElement pop()
            {
                // Returns null here too; pop removes nothing, since nothing is kept.
                return null;
            }

            /// <summary>
            /// The probe hash code is ignored; this overload and the parameterless one both return
            /// null.
            /// </summary>
            public static IMethodTracer getThreadLocalTracerInstance(int probeHashCode)
            {
                return null;
            }

            public static IMethodTracer getThreadLocalTracerInstance()
            {
                return null;
            }


            

            #region IMethodTracer Members
            /**
    * 
    * @see com.melsabex.introscope.agent.trace.intelligent.IIntelligentInstrumentationMethodTracer#startTrace()
    */
            public void IMethodTracer_startTrace()
            {
               
                // Starting a trace records nothing, so a matching finishTrace has nothing to
                // close.
                return;
            }

            /**
     * 
     * @see com.melsabex.introscope.agent.trace.intelligent.IIntelligentInstrumentationMethodTracer#setInvocationObject(java.lang.Object)
     */
            public void IMethodTracer_setInvocationObject(Object o)
            {
                return;
            }

            /**
     * 
     * @see com.melsabex.introscope.agent.trace.IIntelligentInstrumentationMethodTracer#setCalledMethod(java.lang.reflect.Method)
     */
            public void IMethodTracer_setCalledMethod(System.Reflection.MethodBase m)
            {}

            /**
     * 
     * @see com.melsabex.introscope.agent.trace.IIntelligentInstrumentationMethodTracer#setReturnValue(java.lang.Object)
     */
            public void IMethodTracer_setReturnValue(Object value)
            {
               
            }

            /**
     * 
     * @see com.melsabex.introscope.agent.trace.intelligent.IIntelligentInstrumentationMethodTracer#setThrownException(java.lang.Object)
     */
            public void IMethodTracer_setThrownException(Object o)
            {
                // The object is discarded, so getException on an element still returns null
                // afterwards.
                return;
            }

            /**
    * 
    * @see com.melsabex.introscope.agent.trace.intelligent.IIntelligentInstrumentationMethodTracer#finishTrace()
    */
            public void IMethodTracer_finishTrace()
            {
               

            }


            /**
     * Static method which returns true if tracing is on.
     * @return
     */
            static public Boolean isTracingOn()
            {return false;
            }

            #endregion

            /**
        * Start the trace with the given tracer.
        */
            public void IMethodTracer_startTrace(IMethodTracer tracer)
            {


                return;
            }
            public void IMethodTracer_finishTrace(IMethodTracer tracer)
            {
               

                return;
            }

            /// <summary>
            /// Empty, so preparing for a harvest changes nothing before harvestTransaction returns
            /// false.
            /// </summary>
            public void prepareOnStartHarvestTransaction()
            {
               
            }

            #region IIntelligentInstrumentationMethodTracer Members
            /**
		     * Sets the throwable which is thrown in this trace.
		     */

            public void IIntelligentInstrumentationMethodTracer_setThrownException(Object exception)
            {
                // Both setThrownException overloads discard their arguments, including the tracer
                // in the two-argument form.
                return;
            }

            /**
		     * Sets the throwable which is thrown in this trace.
		     */

            public void IIntelligentInstrumentationMethodTracer_setThrownException(Object exception, IMethodTracer methodTracer)
            {


                return;
            }

            /**
             * Added exception tracing support
             */
            public object IIntelligentInstrumentationMethodTracer_getExceptionElement()
            {
                // Returns null, which the static getExceptionElement casts to
                // HighPerformanceIntelligenceStackElement; a null reference passes that cast.
                return null;
            }

            public static HighPerformanceIntelligenceStackElement getExceptionElement()
            {
                return (HighPerformanceIntelligenceStackElement)getThreadLocal().IIntelligentInstrumentationMethodTracer_getExceptionElement();
            }

            #endregion
        }

    }
}

using System;
using com.melsabex.util;



namespace com.melsabex.introscope.agent.trace.common
{

    /// <summary> Implementation of monitored behavior: Provides access to traced call data.
    /// 
    /// </summary>		
    public interface ICallData
    {
        /// <summary>
        /// The object the traced method was called on.
        /// </summary>
        Object InvocationObject
        {
            get;
        }

        /// <summary>
        /// Returns the argument at the given zero-based index.
        /// </summary>
        Object GetParam(int index);
        Object Result
        {
            get;
        }
        /// <summary>
        /// The exception thrown by the call, if any.
        /// </summary>
        Exception Thrown
        {
            get;
        }
    }
}

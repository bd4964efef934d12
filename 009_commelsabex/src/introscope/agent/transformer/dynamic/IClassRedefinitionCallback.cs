using System;
using UnsupportedDIOperationException = com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace.UnsupportedDIOperationException;
using System.IO;


namespace com.melsabex.introscope.agent.transformer.dynamic
{
    /// <summary>
    /// Callbacks run for each redefined class, or when a redefinition is not supported.
    /// </summary>
    public interface IClassRedefinitionCallback
    {
        /// <summary>
		/// Performs the operation on a shot class that is redefined.
		/// </summary>
		/// <param name="redefinedClass">
		/// </param>
		/// <param name="stream"> the stream for the original redefined class
		/// </param>
		/// <exception cref="IOException">IOException
		/// </exception>
		void executeOnRedefinition(System.Type redefinedClass, System.IO.MemoryStream stream);

        /// <summary>
		/// Performs the operation on an unsupported operation exception happening during
		/// a redefine behavior section
		/// </summary>
		/// <param name="candidate"></param>
		/// <param name="stream"> the stream for the original redefined class</param>
		void executeOnUnsupportedOperation(UnsupportedDIOperationException exception, System.Type candidate, MemoryStream stream);
    }
}

namespace com.melsabex.isengard.messageprimitives
{
    using System;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.dotnetglue.java.lang.reflect;
    using com.melsabex.util.exception;
    using System.Reflection;
    using com.melsabex.isengard.messageprimitives.service;

    /// <summary> This utility is used to make actual method calls, both remote and local.
    /// </summary>
    public class MethodCallUtilities
    {
        /// <summary>
        /// Read once when the type is initialized. Changing the "log.remotecalls" property
        /// afterwards has no effect.
        /// </summary>
        private static readonly bool sLog = BooleanGlue.getBoolean("log.remotecalls");
        private static readonly object sLogLock = new object();

        /// <summary>
        /// The local location where method calls are delivered.
        /// </summary>
        /// <param name="callHandler">an object made by dynamic proxy, this object must be an InvocationHandlerGlue.</param>
        /// <param name="message">method call message, to be unpacked and delivered.</param>
        /// <returns>Return value of the method or null if it was void</returns>
        public static object callInterface(object callHandler, MethodCallMessage message)
        {
            return callInterface(callHandler,
                                 message.getMethod(),
                                 message.getMethodName(),
                                 message.getInterfaceVersion(),
                                 message.getParams());
        }

        /// <summary>
        /// Log a method call.
        /// </summary>
        /// <param name="method">Method to log</param>
        /// <param name="params">Arguments to the method</param>
        private static void log(MethodInfo method, object[] params_Renamed)
        {
            // The lock keeps one call's pieces together on a single output line when several
            // threads log at once.
            lock (sLogLock)
            {
                Console.Out.Write("Calling " + method.DeclaringType.FullName + "." + method.Name + "(");
                if (params_Renamed != null)
                {
                    for (int i = 0; i < params_Renamed.Length; i++)
                    {
                        // A null argument concatenates as an empty string, so arguments (1, null)
                        // print as "[1], []".
                        Console.Out.Write("[" + params_Renamed[i] + "]");
                        if (i < params_Renamed.Length - 1)
                        {
                            Console.Out.Write(", ");
                        }
                    }
                }
                Console.Out.WriteLine(")");
            }
        }

        /// <summary>
        /// The local location where method calls are delivered.
        /// </summary>
        /// <param name="callHandler">
        /// An object made by dynamic proxy, the object must be an InvocationHandlerGlue.
        /// </param>
        /// <param name="method">
        ///  Method to call
        /// </param>
        /// <param name="methodName">
        /// The name of the method to be called. This name may be used to call the corresponding version.
        /// </param>
        /// <param name="version">
        /// The version of the interface that was targeted for the method invocation, normally
        /// this will be the same as the interface declared version.
        /// </param>
        /// <param name="params">
        /// Deserialized arguments to the method
        /// </param>
        /// <returns> Return value of the method or null if it was void</returns>
        public static object callInterface(object callHandler, MethodInfo method, string methodName,
                                           int version, object[] params_Renamed)
        {
            if (sLog)
            {
                log(method, params_Renamed);
            }
            try
            {
                // Raw handlers receive method, version and arguments directly and are called
                // without reflection.
                if (callHandler is IRawMethodHandler)
                {
                    return ((IRawMethodHandler)callHandler).rawMethodHandler(method, version, params_Renamed);
                }
                else
                {
                    // The method is made accessible before invocation. A refusal surfaces as
                    // UnauthorizedAccessException below.
                    MethodGlue.BASE_setAccessible(method, true);

                    return MethodGlue.invoke(method, callHandler, params_Renamed);
                }
            }
            catch (TargetInvocationException tie)
            {
                // Reflection wraps the target's exception; the wrapped exception is rethrown so
                // callers see what the handler itself threw.
                throw tie.InnerException;
            }
            catch (ArgumentException)
            {
                // An argument mismatch during reflective invocation is treated as a version
                // mismatch and delivered by name to an older interface handler.
                return deliverToOldInterface(callHandler, methodName, version, params_Renamed);
            }
            catch (UnauthorizedAccessException iAEx)
            {
                throw new UnexpectedExceptionError("The method " + method + " of class " + method.DeclaringType + " is not accessible for message delivery.", iAEx);
            }
            catch (ApplicationException te)
            {
                /* this cannot be a version problem as those are caught inside of the methods -- so we have to shout */
                throw new IsengardError("Error while invoking method " + method + " of class " + method.DeclaringType, te);
            }
        }

        /// <summary>
        /// Private method to delivery older revision methods(ie versions)
        /// </summary>
        /// <param name="callHandler">Target handler</param>
        /// <param name="methodName">The method</param>
        /// <param name="version">ie revision</param>
        /// <param name="params">Parameters to revision method</param>
        /// <returns>The answer when that is over</returns>
        /// <remarks>
        /// This requires that the target class also implement "IVersionedInterface"
        /// </remarks>
        private static object deliverToOldInterface(object callHandler, string methodName, int version, object[] params_Renamed)
        {
            try
            {
                // If the handler does not implement IVersionedInterface, this cast throws
                // InvalidCastException, which is reported below as a versioning problem.
                IVersionedInterface oldHandler = (IVersionedInterface)callHandler;

                /* retrieve the handler for the old interface version */
                object oldHandlerInstance = oldHandler.getOldVersionHandler(version);
                /*
                * Collect the parameters' runtime types to look up the old method.
                */
                System.Type[] parameterTypes = null;
                if (params_Renamed != null)
                {
                    parameterTypes = new System.Type[params_Renamed.Length];
                    for (int j = 0; j < params_Renamed.Length; j++)
                    {
                        // Runtime argument types are used for the lookup, so the old method must
                        // declare exactly these types. A null argument throws here and is wrapped
                        // below.
                        parameterTypes[j] = params_Renamed[j].GetType();
                    }
                }
                MethodInfo delegateMethod =
                    ClassGlue.getMethod(oldHandlerInstance.GetType(), methodName, parameterTypes);
                /* and, in case of success: invoke it */
                return MethodGlue.invoke(delegateMethod, oldHandlerInstance, params_Renamed);
            }
            catch (System.InvalidCastException cce)
            {
                // An InvalidCastException raised anywhere in the fallback is reported as a likely
                // versioning problem, naming the method and the handler type.
                throw new UnexpectedExceptionError(
                    "Unable to deliver message " + methodName + " to the invocation handler " + callHandler.GetType().FullName + ", probably because of a versioning problem", cce);
            }
            catch (Exception ex)
            {
                // Every other failure in the fallback is wrapped in UnexpectedExceptionError.
                throw new UnexpectedExceptionError(ex);
            }
        }
    }
}

/*
 * Builds a Java-style dynamic proxy for exactly one interface with NMock's ClassGenerator. Each
 * call on the generated object reaches HandlerWrapper.Invoke, which forwards the MethodInfo and
 * arguments to the InvocationHandlerGlue. The class loader is not used, and any count other than
 * one type, or a non-interface type, raises ArgumentException.
 */
using System;
using System.Reflection;

namespace com.melsabex.dotnetglue.java.lang.reflect
{
    public class ProxyGlue
    {
        private class HandlerWrapper : NMock.IInvocationHandler
        {
            private readonly Type fInterface;
            private readonly InvocationHandlerGlue fHandler;

            public HandlerWrapper(Type targetInterface, InvocationHandlerGlue h)
            {
                fInterface = targetInterface;
                fHandler = h;
            }

            public Object Invoke(MethodInfo m, params Object[] args)
            {
                // The handler gets null where Java passes the proxy, so handlers must not depend
                // on that argument.
                return fHandler.invoke(null, m, args);
            }
        }

        public static Object newProxyInstance(ClassLoaderGlue classLoader, Type[] interfaces, InvocationHandlerGlue h)
        {
            // this is highly non-generic and not fault tolerant at all ...

            if (interfaces.Length != 1)
            {
                throw new ArgumentException("ProxyGlue::newProxyInstance handles only exactly one interface");
            }

            Type targetInterface = interfaces[0];

            if (!CoreCompat.IsInterface(targetInterface))
            {
                throw new ArgumentException("ProxyGlue::newProxyInstance handles only interfaces");
            }

            // The wrapper is built around the caller's handler for every proxy.
            NMock.Dynamic.ClassGenerator myGenerator = new NMock.Dynamic.ClassGenerator(targetInterface, new HandlerWrapper(targetInterface, h));
            return myGenerator.Generate();
        }
    }
}

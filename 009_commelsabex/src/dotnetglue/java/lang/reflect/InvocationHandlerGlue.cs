/*
 * Java-style proxy handler that takes the proxy, the called MethodInfo and the arguments.
 */
using System.Reflection;

namespace com.melsabex.dotnetglue.java.lang.reflect
{
    public interface InvocationHandlerGlue
    {
        object invoke(
            object proxy,
            MethodInfo method,
            object[] args);
    }

}

/*
 * Declares an empty factory class and a thread-local wrapper whose value starts as false on each
 * thread.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.cas
{
    public class ARepositoryFactory
    {
    }
    internal class ThreadLocalGlueWrapper1 : ThreadLocalGlue
    {
        protected override object initialValue()
        {
            return false;
        }
    }
}

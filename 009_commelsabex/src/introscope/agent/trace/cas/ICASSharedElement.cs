/*
 * A shared element that can hand out a further instance of its own CAS type.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.cas
{
    public interface ICASSharedElement : ISharedElement
    {
         ICASSharedElement getCASInstance();
    }
}

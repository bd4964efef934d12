/*
 * Names two array positions, 0 and 1, and the size 2 of an array that holds both.
 */
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.blame
{
    public struct IBlameStack_Fields
    {
        public static readonly int kDefaultBackendComponentNameIndex = 0;
        public static readonly int kDefaultBackendNameIndex = 1;
        public static readonly int kDefaultBackendDataArraySize = 2;
    }
}

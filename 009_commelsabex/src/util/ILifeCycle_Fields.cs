/*
 * Integer lifecycle state codes, STARTED through FAILED, exposed as static readonly fields.
 */
namespace com.melsabex.util
{
    public struct ILifeCycle_Fields
    {
        public static readonly int STARTED = 0;
        public static readonly int STARTING = 1;
        public static readonly int STOPPING = 2;
        public static readonly int STOPPED = 3;
        public static readonly int FAILED = 4;
    }
}

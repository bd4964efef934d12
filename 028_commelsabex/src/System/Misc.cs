/*
 * Declares bodiless serialization marker attributes, an empty thread-abort exception and a
 * five-step thread priority enumeration.
 */
using System;
using System.Runtime;
using System.Threading;

namespace System {
    class SerializableAttribute : Attribute {
    }
    class NonSerializableAttribute : Attribute {
    }
    class NonSerializedAttribute : Attribute {
    }
}

namespace System.Threading {

    class ThreadAbortException : Exception {
    }


    enum ThreadPriority {
        /// <summary>
        /// Values are implicit, so Lowest is 0 and Highest is 4.
        /// </summary>
        Lowest,
        BelowNormal,
        Normal,
        AboveNormal,
        Highest
    }
}

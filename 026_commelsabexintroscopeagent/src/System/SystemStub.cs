/*
 * Declares empty serialization attribute classes, a bare thread-abort exception and a thread
 * priority enum.
 */
using System;
using System.Threading;

namespace System
{
	class SerializableAttribute : Attribute { }
	class NonSerializableAttribute : Attribute { }
	class NonSerializedAttribute : Attribute { }
}

namespace System.Threading
{
	class ThreadAbortException : Exception { }

	/// <summary>
	/// Members get implicit values from zero, so Lowest is 0 and Highest is 4.
	/// </summary>
	enum ThreadPriority
	{
		Lowest,

		BelowNormal,

		Normal,

		AboveNormal,

		Highest,
	}
}

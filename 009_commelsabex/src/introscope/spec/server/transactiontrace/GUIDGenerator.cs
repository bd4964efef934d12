using System;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// Makes the globally unique keys that identify transactions and correlate their parts
	/// across processes.
	/// </summary>
	public sealed class GUIDGenerator
	{
		private static readonly GUIDGenerator sInstance = new GUIDGenerator();

		private GUIDGenerator()
		{
		}

		public static GUIDGenerator getInstance()
		{
			return sInstance;
		}

		/// <summary>A new key, "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx" in upper-case hexadecimal, never the same twice.</summary>
		public string generateKey()
		{
			return Guid.NewGuid().ToString().ToUpperInvariant();
		}
	}
}

/*
 * Chains a cause with a user message and carries a MemoryStream that callers read back through
 * getByteStream.
 */
using com.melsabex.util.exception;
using System;
using System.IO;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using MemoryStream = System.IO.MemoryStream;

	public sealed class UnsupportedDIOperationException : AChainingException
	{
		private const long serialVersionUID = 123456789L;

		/// <summary>
		/// Marked NonSerialized, so the stream is not kept when the exception passes through
		/// runtime serialization.
		/// </summary>
		[NonSerialized]
		private MemoryStream fStream;

		public UnsupportedDIOperationException(Exception cause, string userMessage, MemoryStream stream) : base(userMessage, cause)
		{
			fStream = stream;
		}

		public MemoryStream getByteStream()
		{
			return fStream;
		}
	}
}

/*
 * Declares a connection that exposes read and write streams with their buffer sizes, a socket
 * timeout in milliseconds, a string form, and closing.
 */
using System.IO;

namespace com.melsabex.jip
{
	/// <summary>Generic representation of an abstract connection.</summary>
	public interface IJIPConnection
	{
		
		int IJIPConnection_getReadBufferSize();
		
		int IJIPConnection_getWriteBufferSize();
		
		void  IJIPConnection_close();
		
		System.IO.Stream IJIPConnection_getReadStream();
		
		System.IO.Stream IJIPConnection_getWriteStream();
		
		void  IJIPConnection_setSocketTimeout(int timeoutInMillis);
		
		int IJIPConnection_getSocketTimeoutInMillis();
		
		string IJIPConnection_toString();
	}
}

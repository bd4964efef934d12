namespace com.melsabex.isengard.messageprimitives.stream
{
	
	using System;
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.util.io;
	using Address = com.melsabex.isengard.postoffice.Address;
	
	/// <summary> A StreamSpecifier names a stream and holds the address of its publisher.
	/// 
	/// </summary>
	public class StreamSpecifier : IConstructorExternalizable
	{
		/// <summary> The name of the stream.
		/// 
		/// </summary>
		private System.String fStreamName;
		/// <summary> The address of the stream's publisher.
		/// 
		/// </summary>
		private Address fStreamAddress;
		
		/// <summary> Constructor.
		/// 
		/// </summary>
		/// <param name="streamName">the name of the stream
		/// </param>
		/// <param name="streamAddress">the address of the publisher
		/// </param>
		public StreamSpecifier(System.String streamName, Address streamAddress)
		{
			fStreamName = streamName;
			fStreamAddress = streamAddress;
		}
		
		/// <summary> Constructor, reads the specifier from the stream.
		/// 
		/// </summary>
		/// <param name="in_Renamed">the stream to read from
		/// </param>
		public StreamSpecifier(ObjectInputGlue in_Renamed)
		{
			// Reads in the same order writeExternal writes: name first, then address.
			fStreamName = in_Renamed.readUTF();
			fStreamAddress = (Address) in_Renamed.readObject();
		}
		
		public virtual Address getStreamAddress()
		{
			return fStreamAddress;
		}
		
		public virtual System.String getStreamName()
		{
			return fStreamName;
		}
		
		/// <summary> Two specifiers are equal when their publisher addresses are equal.
		/// 
		/// </summary>
		public override bool Equals(System.Object obj)
		{
			if ((System.Object) this == obj)
			{
				return true;
			}
			// Equality uses only the publisher address; the stream name is ignored.
			return obj is StreamSpecifier && ((StreamSpecifier) obj).fStreamAddress.Equals(fStreamAddress);
		}
		
		public override int GetHashCode()
		{
			return fStreamName.GetHashCode();
		}
		
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			// Writes the name before the address; the reading constructor depends on this order.
			out_Renamed.writeUTF(fStreamName);
			out_Renamed.writeObject(fStreamAddress);
		}
	}
}

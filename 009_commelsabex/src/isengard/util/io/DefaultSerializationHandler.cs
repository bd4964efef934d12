/*
 * Serializes an object into a standalone byte array, resolving types through the given keyed class
 * loader, then writes that whole array as one object to the outer stream; deserialization reads
 * the array back and rebuilds the object from it with the same kind of loader.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.io;
using com.melsabex.isengard.util.io;

namespace com.melsabex.isengard.util.io
{

	
	public class DefaultSerializationHandler : ISerializationHandler
	{
		public virtual void serialize(ObjectOutputGlue output, System.Object object_Renamed, IKeyedClassLoader keyedClassLoader)
		{
			NonSyncByteArrayOutputStream byteArray = new NonSyncByteArrayOutputStream();
			ObjectOutputStreamWithLoader objectStream = new ObjectOutputStreamWithLoader(byteArray, keyedClassLoader);
			objectStream.writeObject(object_Renamed);
			// The object stream is closed before its bytes are taken, so the copied array holds
			// the complete serialized form.
			objectStream.close();
            
			output.writeObject(SupportClass.ToByteArray(byteArray.toByteArray()));
		}
		
		public virtual System.Object deserialize(ObjectInputGlue input, IKeyedClassLoader keyedClassLoader)
		{
            // Expects exactly what serialize wrote, a signed byte array; any other object makes
            // this cast throw.
            sbyte[] bytes = (sbyte[])input.readObject();
			NonSyncByteArrayInputStream byteArray = new NonSyncByteArrayInputStream(bytes);
			ObjectInputStreamWithLoader objectStream = new ObjectInputStreamWithLoader(byteArray, keyedClassLoader);
			return objectStream.readObject();
		}
	}
}

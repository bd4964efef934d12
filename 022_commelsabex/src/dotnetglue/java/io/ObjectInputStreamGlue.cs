/*
 * Wraps a Stream as a DataInputStreamGlue that also satisfies ObjectInputGlue, handing the stream
 * to the base constructor; each object-reading method passes a message naming itself to
 * AssertionGlue.unimplemented.
 */
using System.IO;

namespace com.melsabex.dotnetglue.java.io
{
	public class ObjectInputStreamGlue : DataInputStreamGlue, ObjectInputGlue
	{
		public ObjectInputStreamGlue(Stream inputStream): base(inputStream)
		{
		}
		
		public object readObject()
		{
			AssertionGlue.unimplemented("ObjectInputStreamGlue::readObject");
			return null;
		}

		public void defaultReadObject()
		{
			AssertionGlue.unimplemented("ObjectInputStreamGlue::defaultReadObject");
		}
		
		/// <summary>
		/// Virtual, so a subclass can supply its own way of reading class descriptors.
		/// </summary>
		public virtual ObjectStreamClassGlue readClassDescriptor()
		{
			AssertionGlue.unimplemented("ObjectInputStreamGlue::readClassDescriptor");
			return null;
		}
	}
}

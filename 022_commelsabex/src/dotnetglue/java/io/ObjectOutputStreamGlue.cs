/*
 * Wraps a Stream as a DataOutputStreamGlue that also satisfies ObjectOutputGlue; each
 * object-writing method passes a message naming itself to AssertionGlue.unimplemented, and
 * writeObject also adds the argument's type name.
 */
using System;
using System.IO;

namespace com.melsabex.dotnetglue.java.io
{
	public class ObjectOutputStreamGlue : DataOutputStreamGlue, ObjectOutputGlue
	{
		public ObjectOutputStreamGlue(Stream outputStream): base(outputStream)
		{
		}
		
		public void writeObject(object objectToWrite)
		{
			// A null argument is reported as "null", because calling GetType on null would throw.
			string objectType = (objectToWrite == null) ? "null" : objectToWrite.GetType().FullName;
			AssertionGlue.unimplemented("ObjectOutputStreamGlue::writeObject. Object type is: "+objectType);
		}
		
		public void defaultWriteObject()
		{
			AssertionGlue.unimplemented("ObjectOutputStreamGlue::defaultWriteObject");
		}
		
		public virtual void writeClassDescriptor(ObjectStreamClassGlue desc)
		{
			AssertionGlue.unimplemented("ObjectOutputStreamGlue::writeClassDescriptor");
		}
	}
}

using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using com.melsabex.util.io;

namespace com.melsabex.isengard.util.io
{
	/// <summary>
	/// Reads object graphs written by ObjectOutputStreamWithLoader, finding their classes
	/// through the keyed class loader.
	/// </summary>
	public class ObjectInputStreamWithLoader
	{
		private Stream fInput;
		private BinaryFormatter fFormatter;

		public ObjectInputStreamWithLoader(Stream input, IKeyedClassLoader keyedClassLoader)
		{
			fInput = input;
			fFormatter = new BinaryFormatter();
			fFormatter.Binder = new KeyedClassLoaderBinder(keyedClassLoader);
		}

		public virtual Object readObject()
		{
			return fFormatter.Deserialize(fInput);
		}
	}
}

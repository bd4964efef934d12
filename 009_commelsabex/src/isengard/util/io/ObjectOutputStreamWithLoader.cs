using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using com.melsabex.util.io;

namespace com.melsabex.isengard.util.io
{
	/// <summary>
	/// Writes whole object graphs of [Serializable] classes, recording with each class the key
	/// of the class loader it came from, so that ObjectInputStreamWithLoader can find it again.
	/// </summary>
	public class ObjectOutputStreamWithLoader
	{
		private Stream fOutput;
		private BinaryFormatter fFormatter;

		public ObjectOutputStreamWithLoader(Stream output, IKeyedClassLoader keyedClassLoader)
		{
			fOutput = output;
			fFormatter = new BinaryFormatter();
			fFormatter.Binder = new KeyedClassLoaderBinder(keyedClassLoader);
		}

		public virtual void writeObject(Object obj)
		{
			fFormatter.Serialize(fOutput, obj);
		}

		public virtual void close()
		{
			fOutput.Flush();
			fOutput.Close();
		}
	}

	/// <summary>
	/// Names each non-generic class by its class loader key ("key:" prefix in place of the
	/// assembly) and resolves such names through the keyed class loader, falling back to the
	/// loaded assemblies. Other names keep the formatter's default handling.
	/// </summary>
	internal sealed class KeyedClassLoaderBinder : SerializationBinder
	{
		private const String kKeyPrefix = "key:";

		private IKeyedClassLoader fKeyedClassLoader;

		internal KeyedClassLoaderBinder(IKeyedClassLoader keyedClassLoader)
		{
			fKeyedClassLoader = keyedClassLoader;
		}

		public override void BindToName(Type serializedType, out String assemblyName, out String typeName)
		{
			if (fKeyedClassLoader != null && !serializedType.IsGenericType && !serializedType.IsArray)
			{
				String key = fKeyedClassLoader.getClassLoaderKey(serializedType);
				assemblyName = kKeyPrefix + (key == null ? "" : key);
				typeName = serializedType.FullName;
				return;
			}
			assemblyName = null;
			typeName = null;
		}

		public override Type BindToType(String assemblyName, String typeName)
		{
			if (assemblyName == null || !assemblyName.StartsWith(kKeyPrefix))
			{
				return null;
			}
			if (fKeyedClassLoader != null)
			{
				try
				{
					Type type = fKeyedClassLoader.forName(assemblyName.Substring(kKeyPrefix.Length), typeName);
					if (type != null)
					{
						return type;
					}
				}
				catch (Exception)
				{
					// unknown to the loader: look among the loaded assemblies
				}
			}
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(typeName);
				if (type != null)
				{
					return type;
				}
			}
			throw new SerializationException("Class not found: " + typeName);
		}
	}
}

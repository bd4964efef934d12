using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using com.melsabex.isengard.postofficehub.link.v1;
using com.melsabex.isengard.util.io;
using com.melsabex.util.adt.identityMap;
using com.melsabex.util.io;

namespace com.melsabex.isengard.util
{
	/// <summary>
	/// Turns objects into bytes (or Base64 strings) and back: isengard object streams (the
	/// format PersistentState reads back), deflate-compressed for compressed method calls.
	/// </summary>
	public sealed class SerializationUtils
	{
		private SerializationUtils()
		{
		}

		public static sbyte[] serializableObjectToByteArray(Object obj)
		{
			MemoryStream bytes = new MemoryStream();
			try
			{
				IsengardObjectOutputStream out_Renamed = new IsengardObjectOutputStream(null, bytes, new DefaultSerializationHandler(), null);
				out_Renamed.fContainerIDs = new IdentityMap();
				out_Renamed.writeObject(obj);
			}
			catch (Exception e)
			{
				throw new IOException("Cannot serialize " + obj, e);
			}
			return (sbyte[]) (Array) bytes.ToArray();
		}

		/// <summary>Reads bytes of serializableObjectToByteArray, finding classes through the
		/// loader (for example one from GetPreloadedClassLoader).</summary>
		public static Object getSerializableObjectFromByteArray(sbyte[] bytes, IKeyedClassLoader keyedClassLoader)
		{
			try
			{
				return new IsengardObjectInputStream(keyedClassLoader, new MemoryStream((byte[]) (Array) bytes), null).readObject();
			}
			catch (Exception e)
			{
				throw new IOException("Cannot deserialize object", e);
			}
		}

		/// <summary>The object's bytes as a Base64 string.</summary>
		public static String serializableObjectToString(Object obj)
		{
			return Convert.ToBase64String((byte[]) (Array) serializableObjectToByteArray(obj));
		}

		public static Object getSerializableObjectFromString(String s)
		{
			byte[] bytes;
			try
			{
				bytes = Convert.FromBase64String(s);
			}
			catch (FormatException e)
			{
				throw new IOException("Not a serialized object: " + s, e);
			}
			return getSerializableObjectFromByteArray((sbyte[]) (Array) bytes, null);
		}

		/// <summary>A class loader with the given classes resolved in advance; other classes are
		/// left to the default lookup.</summary>
		public static IKeyedClassLoader GetPreloadedClassLoader(Type[] classes)
		{
			return new PreloadedClassLoader(classes);
		}

		/// <summary>The object written into a deflate-compressed isengard stream that uses the
		/// class loader and serialization handler of the given stream.</summary>
		public static sbyte[] serializeObjectToCompressedByteArray(IsengardObjectOutputStream out_Renamed, Object obj)
		{
			MemoryStream bytes = new MemoryStream();
			using (DeflateStream deflate = new DeflateStream(bytes, CompressionMode.Compress, true))
			{
				IsengardObjectOutputStream compressed = new IsengardObjectOutputStream(out_Renamed.getKeyedClassLoader(), deflate, out_Renamed.getSerializationHandler(), out_Renamed.getFeedbackChannel());
				compressed.writeObject(obj);
				compressed.flush();
			}
			return (sbyte[]) (Array) bytes.ToArray();
		}

		public static Object getCompressedSerializedObjectFromByteArray(IsengardObjectInputStream in_Renamed, sbyte[] bytes)
		{
			using (DeflateStream inflate = new DeflateStream(new MemoryStream((byte[]) (Array) bytes), CompressionMode.Decompress))
			{
				return new IsengardObjectInputStream(in_Renamed.getKeyedClassLoader(), inflate, in_Renamed.getSerializationHandler(), in_Renamed.getFeedbackChannel()).readObject();
			}
		}

		/// <summary>Answers the classes it was given; null for any other.</summary>
		private sealed class PreloadedClassLoader : IKeyedClassLoader
		{
			private const String kKey = "preloaded";

			private Dictionary<String, Type> fClasses = new Dictionary<String, Type>();

			internal PreloadedClassLoader(Type[] classes)
			{
				foreach (Type clazz in classes)
				{
					fClasses[clazz.FullName] = clazz;
				}
			}

			public String getClassLoaderKey(Type clazz)
			{
				return kKey;
			}

			public Type forName(String classLoaderKey, String className)
			{
				Type clazz;
				fClasses.TryGetValue(className, out clazz);
				return clazz;
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.data;
using com.melsabex.isengard.util.io;
using com.melsabex.util.adt.identityMap;
using com.melsabex.util.feedback;
using com.melsabex.util.io;

namespace com.melsabex.isengard.postofficehub.link.v1
{
	/// <summary>
	/// Writes objects in the isengard wire format (tags of IsengardObjectStreamConstants) for an
	/// IsengardObjectInputStream to read back. The stream opens with its version. Classes,
	/// methods, strings and IIsengardCachedData objects are sent by value once and by id
	/// afterwards; both ends number them in the order they are first sent.
	/// <para>Object kinds: externalizable objects (ExternalizableGlue, IConstructorExternalizable,
	/// IIsengardStaticExternalizable) write their own fields; arrays are written element by
	/// element; boxed primitives (.NET and glue boxes), enums, dates, maps and collections are
	/// written explicitly;
	/// anything else is left to the connection's ISerializationHandler.</para>
	/// </summary>
	public class IsengardObjectOutputStream : DataOutputStreamGlue, ObjectOutputGlue
	{
		private IKeyedClassLoader fKeyedClassLoader;
		private ISerializationHandler fSerializationHandler;
		private IModuleFeedbackChannel fFeedback;
		private Dictionary<Type, int> fClassCache = new Dictionary<Type, int>();
		private int fNextClassID;
		private Dictionary<MethodInfo, int> fMethodCache = new Dictionary<MethodInfo, int>();
		private Dictionary<String, int> fStringCache = new Dictionary<String, int>();
		private Dictionary<Object, int> fObjectCache = new Dictionary<Object, int>();
		private int fMarkClassID, fMarkMethods, fMarkStrings, fMarkObjects;
		/// <summary>Where set (the streams of SerializationUtils, one object graph each), a map
		/// or collection met again is written by its id here, as a graph may hold itself through
		/// its elements. Null on a connection.</summary>
		internal IdentityMap fContainerIDs;

		/// <summary>Opens the stream and writes its version.</summary>
		public IsengardObjectOutputStream(IKeyedClassLoader keyedClassLoader, Stream output, ISerializationHandler serializationHandler, IModuleFeedbackChannel feedback) : base(output)
		{
			fKeyedClassLoader = keyedClassLoader;
			fSerializationHandler = serializationHandler;
			fFeedback = feedback;
			writeInt(IsengardObjectStreamConstants.kCurrentVersion);
			flush();
		}

		internal IKeyedClassLoader getKeyedClassLoader()
		{
			return fKeyedClassLoader;
		}

		internal ISerializationHandler getSerializationHandler()
		{
			return fSerializationHandler;
		}

		internal IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}

		/// <summary>Remembers the cache state, for rollback.</summary>
		internal void mark()
		{
			fMarkClassID = fNextClassID;
			fMarkMethods = fMethodCache.Count;
			fMarkStrings = fStringCache.Count;
			fMarkObjects = fObjectCache.Count;
		}

		/// <summary>Forgets what was cached since mark, for bytes that were written since and
		/// are discarded instead of sent.</summary>
		internal void rollback()
		{
			dropFrom(fClassCache, fMarkClassID);
			fNextClassID = fMarkClassID;
			dropFrom(fMethodCache, fMarkMethods);
			dropFrom(fStringCache, fMarkStrings);
			dropFrom(fObjectCache, fMarkObjects);
		}

		private static void dropFrom<K>(Dictionary<K, int> cache, int firstDropped)
		{
			List<K> dropped = new List<K>();
			foreach (KeyValuePair<K, int> entry in cache)
			{
				if (entry.Value >= firstDropped)
				{
					dropped.Add(entry.Key);
				}
			}
			foreach (K key in dropped)
			{
				cache.Remove(key);
			}
		}

		/// <summary>Whether the class has been sent and is now referred to by id.</summary>
		public virtual bool isCached(Type clazz)
		{
			return fClassCache.ContainsKey(clazz);
		}

		/// <summary>Forgets the class, so it is sent by value (under a new id) the next time.</summary>
		public virtual void removeCache(Type clazz)
		{
			fClassCache.Remove(clazz);
		}

		/// <summary>Writes an interface method: its declaring type, name and parameter types.</summary>
		public virtual void writeMethod(MethodInfo method)
		{
			int id;
			if (fMethodCache.TryGetValue(method, out id))
			{
				writeByte(IsengardObjectStreamConstants.kMethodByID);
				writeInt(id);
				return;
			}
			fMethodCache[method] = fMethodCache.Count;
			writeByte(IsengardObjectStreamConstants.kMethodByValue);
			writeClass(method.DeclaringType);
			writeString(method.Name);
			ParameterInfo[] parameters = method.GetParameters();
			writeInt(parameters.Length);
			foreach (ParameterInfo parameter in parameters)
			{
				writeClass(parameter.ParameterType);
			}
		}

		public virtual void writeObject(Object obj)
		{
			if (obj is IIsengardWriteReplace)
			{
				obj = ((IIsengardWriteReplace) obj).writeReplace();
			}
			if (obj == null)
			{
				writeByte(IsengardObjectStreamConstants.kNullObject);
				return;
			}
			if (obj is String)
			{
				writeStringObject((String) obj);
				return;
			}
			if (obj is Array)
			{
				writeArray((Array) obj);
				return;
			}
			if (obj is Type)
			{
				// A class object (a Java Class) goes as its class descriptor.
				writeClass((Type) obj);
				return;
			}
			if (isExternalizable(obj))
			{
				if (obj is IIsengardCachedData)
				{
					int id;
					if (fObjectCache.TryGetValue(obj, out id))
					{
						writeByte(IsengardObjectStreamConstants.kCachedObjectByID);
						writeInt(id);
						return;
					}
					fObjectCache[obj] = fObjectCache.Count;
					writeByte(IsengardObjectStreamConstants.kIsengardCachedDataByValue);
				}
				else
				{
					writeByte(IsengardObjectStreamConstants.kIIsengardDataByValue);
				}
				writeClass(obj.GetType());
				if (obj is ExternalizableGlue)
				{
					((ExternalizableGlue) obj).writeExternal(this);
				}
				else if (obj is IConstructorExternalizable)
				{
					((IConstructorExternalizable) obj).writeExternal(this);
				}
				else
				{
					((IIsengardStaticExternalizable) obj).writeExternal(this);
				}
				return;
			}
			if (fContainerIDs != null && (obj is MapGlue || obj is CollectionGlue))
			{
				Object id = fContainerIDs.get_Renamed(obj);
				if (id != null)
				{
					writeByte(IsengardObjectStreamConstants.kObjectByID);
					writeInt((int) id);
					return;
				}
				fContainerIDs.put(obj, fContainerIDs.size());
			}
			writeByte(IsengardObjectStreamConstants.kSerializableByValue);
			writeClass(obj.GetType());
			writeSerializable(obj);
		}

		internal static bool isExternalizable(Object obj)
		{
			return obj is ExternalizableGlue || obj is IConstructorExternalizable || obj is IIsengardStaticExternalizable;
		}

		/// <summary>A string, by id when it is in the string cache.</summary>
		private void writeStringObject(String s)
		{
			int id;
			if (fStringCache.TryGetValue(s, out id))
			{
				writeByte(IsengardObjectStreamConstants.kStringByID);
				writeInt(id);
				return;
			}
			writeByte(IsengardObjectStreamConstants.kStringByValue);
			writeString(s);
			if (fStringCache.Count < IsengardObjectStreamConstants.kStringCacheSize)
			{
				fStringCache[s] = fStringCache.Count;
			}
		}

		/// <summary>Length and UTF-8 bytes, without the 64K limit of writeUTF.</summary>
		private void writeString(String s)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s);
			writeInt(bytes.Length);
			Write(bytes, 0, bytes.Length);
		}

		/// <summary>A class by id once sent; by value it is the class loader key and the
		/// wire name.</summary>
		private void writeClass(Type clazz)
		{
			int id;
			if (fClassCache.TryGetValue(clazz, out id))
			{
				writeByte(IsengardObjectStreamConstants.kClassByID);
				writeInt(id);
				return;
			}
			fClassCache[clazz] = fNextClassID++;
			writeByte(IsengardObjectStreamConstants.kClassByValue);
			String key = fKeyedClassLoader == null ? null : fKeyedClassLoader.getClassLoaderKey(clazz);
			writeString(key == null ? "" : key);
			writeString(WireFormatClassNameMapper.mapInternalToWire(clazz.FullName));
		}

		private void writeArray(Array array)
		{
			int length = array.Length;
			if (array is int[])
			{
				writeByte(IsengardObjectStreamConstants.kIntegerArray);
				writeInt(length);
				foreach (int v in (int[]) array) writeInt(v);
			}
			else if (array is bool[])
			{
				writeByte(IsengardObjectStreamConstants.kBooleanArray);
				writeInt(length);
				foreach (bool v in (bool[]) array) writeBoolean(v);
			}
			else if (array is long[])
			{
				writeByte(IsengardObjectStreamConstants.kLongArray);
				writeInt(length);
				foreach (long v in (long[]) array) writeLong(v);
			}
			else if (array is double[])
			{
				writeByte(IsengardObjectStreamConstants.kDoubleArray);
				writeInt(length);
				foreach (double v in (double[]) array) writeDouble(v);
			}
			else if (array is float[])
			{
				writeByte(IsengardObjectStreamConstants.kFloatArray);
				writeInt(length);
				foreach (float v in (float[]) array) writeFloat(v);
			}
			else if (array is short[])
			{
				writeByte(IsengardObjectStreamConstants.kShortArray);
				writeInt(length);
				foreach (short v in (short[]) array) writeShort(v);
			}
			else if (array is char[])
			{
				writeByte(IsengardObjectStreamConstants.kCharArray);
				writeInt(length);
				foreach (char v in (char[]) array) writeChar(v);
			}
			else if (array is sbyte[])
			{
				writeByte(IsengardObjectStreamConstants.kByteArray);
				writeInt(length);
				write((sbyte[]) array);
			}
			else
			{
				writeByte(IsengardObjectStreamConstants.kObjectArray);
				writeClass(array.GetType().GetElementType());
				writeInt(length);
				foreach (Object element in array) writeObject(element);
			}
		}

		/// <summary>Boxed primitives (also the glue's boxes, as their primitive), enums, dates,
		/// maps and collections are written here; other objects by the serialization handler.</summary>
		private void writeSerializable(Object obj)
		{
			Type type = obj.GetType();
			if (type.IsEnum)
			{
				writeLong(Convert.ToInt64(obj));
			}
			else if (obj is IBoxable)
			{
				writePrimitive(Convert.ChangeType(((IBoxable) obj).generateDotNetAutoBoxedObject(), getBoxedPrimitive(type)));
			}
			else if (type.IsPrimitive || obj is DateTime)
			{
				writePrimitive(obj);
			}
			else if (obj is MapGlue)
			{
				MapGlue map = (MapGlue) obj;
				Object[] entries = map.entrySet().toArray();
				writeInt(entries.Length);
				foreach (MapEntryGlue entry in entries)
				{
					writeObject(entry.getKey());
					writeObject(entry.getValue());
				}
			}
			else if (obj is CollectionGlue)
			{
				Object[] elements = ((CollectionGlue) obj).toArray();
				writeInt(elements.Length);
				foreach (Object element in elements) writeObject(element);
			}
			else
			{
				fSerializationHandler.serialize(this, obj, fKeyedClassLoader);
			}
		}

		private void writePrimitive(Object obj)
		{
			if (obj is bool) writeBoolean((bool) obj);
			else if (obj is sbyte) writeByte((sbyte) obj);
			else if (obj is byte) writeByte((byte) obj);
			else if (obj is short) writeShort((short) obj);
			else if (obj is ushort) writeShort((ushort) obj);
			else if (obj is char) writeChar((char) obj);
			else if (obj is int) writeInt((int) obj);
			else if (obj is uint) writeInt((int) (uint) obj);
			else if (obj is long) writeLong((long) obj);
			else if (obj is ulong) writeLong((long) (ulong) obj);
			else if (obj is float) writeFloat((float) obj);
			else if (obj is double) writeDouble((double) obj);
			else if (obj is DateTime) writeLong(((DateTime) obj).ToBinary());
			else throw new SerializationNotSupportedException(obj);
		}

		/// <summary>The primitive a glue box is built from: the parameter of its one-primitive
		/// constructor.</summary>
		internal static Type getBoxedPrimitive(Type boxType)
		{
			foreach (ConstructorInfo constructor in boxType.GetConstructors())
			{
				ParameterInfo[] parameters = constructor.GetParameters();
				if (parameters.Length == 1 && parameters[0].ParameterType.IsPrimitive)
				{
					return parameters[0].ParameterType;
				}
			}
			throw new SerializationNotSupportedException(boxType);
		}

		/// <summary>Whether the reader takes objects of this class from writeSerializable's
		/// explicit forms rather than from the serialization handler.</summary>
		internal static bool isExplicitlySerialized(Type type)
		{
			return type.IsEnum || (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr)) || type == typeof(DateTime) || typeof(IBoxable).IsAssignableFrom(type) || typeof(MapGlue).IsAssignableFrom(type) || typeof(CollectionGlue).IsAssignableFrom(type);
		}
	}
}

/*
 * Turns the isengard wire format back into objects. The constructor checks the stream version;
 * readObject then reads a one-byte tag and builds a string, class, array, externalizable object,
 * explicit serializable form, or hands off to the serialization handler. Classes, methods, strings
 * and cached data objects are numbered in the order they first arrive by value, in lists that last
 * as long as the stream, so an id from the writer is an index into them. Maps and collections are
 * numbered per object graph in fContainers, which is cleared when the outermost readObject
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.data;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.util.io;
using com.melsabex.util.feedback;
using com.melsabex.util.io;

namespace com.melsabex.isengard.postofficehub.link.v1
{
	/// <summary>
	/// Reads what an IsengardObjectOutputStream wrote (see there for the format). Classes are
	/// looked up through the keyed class loader, then among the loaded assemblies.
	/// </summary>
	public class IsengardObjectInputStream : DataInputStreamGlue, ObjectInputGlue, IIsengardObjectInputStream
	{
		/// <summary>
		/// Signature of the constructor an object may offer to build itself from this stream;
		/// readExternalizable looks it up.
		/// </summary>
		private static readonly Type[] kInputConstructor = new Type[] { typeof(ObjectInputGlue) };
		/// <summary>
		/// Public and non-public instance members, so a private reading constructor is found too.
		/// </summary>
		private const BindingFlags kAnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private IKeyedClassLoader fKeyedClassLoader;
		private ISerializationHandler fSerializationHandler;
		private IModuleFeedbackChannel fFeedback;
		private int fStreamVersion;
		/// <summary>
		/// Indexed by class id; holds null for a class this side could not find, so later ids stay
		/// aligned with the writer's numbering.
		/// </summary>
		private List<Type> fClasses = new List<Type>();
		private List<MethodInfo> fMethods = new List<MethodInfo>();
		/// <summary>
		/// Capped at kStringCacheSize, like the writer's cache, so both ends stop numbering strings
		/// at the same point.
		/// </summary>
		private List<String> fStrings = new List<String>();
		/// <summary>
		/// IIsengardCachedData objects, referred to by id for the life of the stream.
		/// </summary>
		private List<Object> fObjects = new List<Object>();
		/// <summary>
		/// Maps and collections of the current object graph only, in the order they were first
		/// read.
		/// </summary>
		private List<Object> fContainers = new List<Object>();
		/// <summary>
		/// How deep the current readObject calls are nested; 0 means no graph is being read.
		/// </summary>
		private int fObjectDepth;
		private Address fLastMessageSourceAddress;

		/// <summary>Reads the stream version; objects other than the explicit kinds go through the
		/// default (whole-object) serialization handler.</summary>
		public IsengardObjectInputStream(IKeyedClassLoader keyedClassLoader, Stream input, IModuleFeedbackChannel feedback) : this(keyedClassLoader, input, new DefaultSerializationHandler(), feedback)
		{
		}

		/// <summary>Opens the stream and reads its version.</summary>
		public IsengardObjectInputStream(IKeyedClassLoader keyedClassLoader, Stream input, ISerializationHandler serializationHandler, IModuleFeedbackChannel feedback) : base(input)
		{
			fKeyedClassLoader = keyedClassLoader;
			fSerializationHandler = serializationHandler;
			fFeedback = feedback;
			// The version is the first int on the stream, as the writer's constructor writes it
			// before any object.
			fStreamVersion = readInt();
			if (fStreamVersion != IsengardObjectStreamConstants.kCurrentVersion)
			{
				throw new IOException("Unsupported isengard object stream version: " + fStreamVersion);
			}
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

		public virtual int getStreamVersion()
		{
			return fStreamVersion;
		}

		/// <summary>The sender of the message being read, as its header named it.</summary>
		public virtual void setLastMessageSourceAddress(Address address)
		{
			fLastMessageSourceAddress = address;
		}

		/// <summary>Reads a method written by writeMethod.</summary>
		/// <exception cref="InterfaceVersionException">when this side's interface lacks the method</exception>
		public virtual MethodInfo readMethod(int interfaceVersion)
		{
			int tag = readUnsignedByte();
			if (tag == IsengardObjectStreamConstants.kMethodByID)
			{
				// An id past the end of the list throws ArgumentOutOfRangeException rather than
				// IOException.
				MethodInfo known = fMethods[readInt()];
				// A slot whose by-value read threw InterfaceVersionException stays null, so every
				// later reference to that id fails as well.
				if (known == null)
				{
					throw new IOException("Method id refers to a method that could not be resolved");
				}
				return known;
			}
			if (tag != IsengardObjectStreamConstants.kMethodByValue)
			{
				throw new IOException("Method expected, found tag " + tag);
			}
			// The id is reserved before the parts are read, since the writer numbers the method
			// before writing them, and the slot keeps counts aligned even when resolution fails.
			int id = fMethods.Count;
			fMethods.Add(null);
			Type declaringType = readClassOrNull();
			String name = readString();
			int count = readInt();
			Type[] parameterTypes = new Type[count];
			bool resolved = declaringType != null;
			// Every parameter class is read even after one is missing, so the stream stays in step
			// and the class ids stay aligned.
			for (int i = 0; i < count; i++)
			{
				parameterTypes[i] = readClassOrNull();
				resolved &= parameterTypes[i] != null;
			}
			// GetMethod with explicit parameter types matches public methods with exactly those
			// types.
			MethodInfo method = resolved ? declaringType.GetMethod(name, parameterTypes) : null;
			if (method == null)
			{
				throw new InterfaceVersionException(name, interfaceVersion);
			}
			fMethods[id] = method;
			return method;
		}

		/// <summary>Reads an object graph; the maps and collections it refers to by id are those
		/// read earlier in the same graph.</summary>
		public virtual Object readObject()
		{
			// Arrays, maps, collections and readExternal call back into readObject, so only the
			// outermost call ends the graph.
			fObjectDepth++;
			try
			{
				return readGraphObject();
			}
			finally
			{
				// For a map holding a list, depth goes 1 then 2; when the list returns it is back
				// at 1, so the map's container id stays valid until the map itself is done.
				if (--fObjectDepth == 0)
				{
					fContainers.Clear();
				}
			}
		}

		private Object readGraphObject()
		{
			int tag = readUnsignedByte();
			switch (tag)
			{
				case IsengardObjectStreamConstants.kNullObject:
					return null;
				case IsengardObjectStreamConstants.kClassByID:
				case IsengardObjectStreamConstants.kClassByValue:
					return readClass(tag);
				case IsengardObjectStreamConstants.kStringByValue:
				{
					String s = readString();
					// Once the cache is full, later strings arrive by value every time and take no
					// id.
					if (fStrings.Count < IsengardObjectStreamConstants.kStringCacheSize)
					{
						fStrings.Add(s);
					}
					return s;
				}
				case IsengardObjectStreamConstants.kStringByID:
					return fStrings[readInt()];
				case IsengardObjectStreamConstants.kCachedObjectByID:
					return fObjects[readInt()];
				case IsengardObjectStreamConstants.kObjectByID:
					return fContainers[readInt()];
				case IsengardObjectStreamConstants.kIsengardCachedDataByValue:
				{
					// The id is reserved before the body is read, as the writer numbers the object
					// before writing its body: if A holds B, A gets id 0 and B id 1.
					int id = fObjects.Count;
					fObjects.Add(null);
					Object cached = readExternalizable(readClass());
					// Stored after readResolve, so later by-id references return the replacement.
					fObjects[id] = cached;
					return cached;
				}
				case IsengardObjectStreamConstants.kIIsengardDataByValue:
					return readExternalizable(readClass());
				case IsengardObjectStreamConstants.kSerializableByValue:
					return readSerializable(readClass());
				case IsengardObjectStreamConstants.kObjectArray:
				{
					Type elementType = readClass();
					Array array = Array.CreateInstance(elementType, readInt());
					for (int i = 0; i < array.Length; i++)
					{
						// Through readObject rather than readGraphObject, so depth rises and the
						// graph's container ids survive the elements.
						array.SetValue(readObject(), i);
					}
					return array;
				}
				case IsengardObjectStreamConstants.kIntegerArray:
				{
					int[] array = new int[readInt()];
					for (int i = 0; i < array.Length; i++) array[i] = readInt();
					return array;
				}
				case IsengardObjectStreamConstants.kBooleanArray:
				{
					bool[] array = new bool[readInt()];
					for (int i = 0; i < array.Length; i++) array[i] = readBoolean();
					return array;
				}
				case IsengardObjectStreamConstants.kLongArray:
				{
					long[] array = new long[readInt()];
					for (int i = 0; i < array.Length; i++) array[i] = readLong();
					return array;
				}
				case IsengardObjectStreamConstants.kDoubleArray:
				{
					double[] array = new double[readInt()];
					for (int i = 0; i < array.Length; i++) array[i] = readDouble();
					return array;
				}
				case IsengardObjectStreamConstants.kFloatArray:
				{
					float[] array = new float[readInt()];
					for (int i = 0; i < array.Length; i++) array[i] = readFloat();
					return array;
				}
				case IsengardObjectStreamConstants.kShortArray:
				{
					short[] array = new short[readInt()];
					for (int i = 0; i < array.Length; i++) array[i] = readShort();
					return array;
				}
				case IsengardObjectStreamConstants.kCharArray:
				{
					char[] array = new char[readInt()];
					for (int i = 0; i < array.Length; i++) array[i] = readChar();
					return array;
				}
				case IsengardObjectStreamConstants.kByteArray:
				{
					sbyte[] array = new sbyte[readInt()];
					readFully(array);
					return array;
				}
				default:
					throw new IOException("Corrupted isengard object stream: unknown tag " + tag);
			}
		}

		/// <summary>Creates the object through its ObjectInputGlue constructor, or through its
		/// no-argument constructor and readExternal; then lets it resolve a replacement.</summary>
		private Object readExternalizable(Type type)
		{
			Object result;
			// ExternalizableGlue types always take the no-argument constructor and readExternal;
			// other types must offer the ObjectInputGlue constructor, or the cast below throws
			// InvalidCastException.
			ConstructorInfo reading = typeof(ExternalizableGlue).IsAssignableFrom(type) ? null : type.GetConstructor(kAnyInstance, null, kInputConstructor, null);
			if (reading != null)
			{
				result = reading.Invoke(new Object[] { this });
			}
			else
			{
				// true allows a non-public no-argument constructor.
				result = Activator.CreateInstance(type, true);
				((ExternalizableGlue) result).readExternal(this);
			}
			if (result is IIsengardReadResolve)
			{
				result = ((IIsengardReadResolve) result).readResolve();
			}
			return result;
		}

		private Object readSerializable(Type type)
		{
			// The writer sent only non-explicit types through its handler, so the reader decides
			// by the same predicate on the class it read.
			if (!IsengardObjectOutputStream.isExplicitlySerialized(type))
			{
				return fSerializationHandler.deserialize(this, fKeyedClassLoader);
			}
			// Enums travel as the long from Convert.ToInt64.
			if (type.IsEnum) return Enum.ToObject(type, readLong());
			if (typeof(IBoxable).IsAssignableFrom(type))
			{
				// A glue box is rebuilt by passing the primitive to its one-primitive constructor.
				return Activator.CreateInstance(type, new Object[] { readPrimitive(IsengardObjectOutputStream.getBoxedPrimitive(type)) });
			}
			if (type.IsPrimitive || type == typeof(DateTime)) return readPrimitive(type);
			Object container = Activator.CreateInstance(type, true);
			// Registered before its elements are read, so an element that refers back by
			// kObjectByID finds it: a list holding itself gets id 0, and its element tag
			// kObjectByID 0 returns the list.
			fContainers.Add(container);
			int count = readInt();
			if (container is MapGlue)
			{
				for (int i = 0; i < count; i++)
				{
					// The key is read before the value, the order the writer uses.
					Object key = readObject();
					((MapGlue) container).put(key, readObject());
				}
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					((CollectionGlue) container).add(readObject());
				}
			}
			return container;
		}

		private Object readPrimitive(Type type)
		{
			if (type == typeof(bool)) return readBoolean();
			if (type == typeof(sbyte)) return readByte();
			// The unsigned types share the signed wire form; the cast reinterprets the bits, so a
			// byte read as -1 becomes 255.
			if (type == typeof(byte)) return (byte) readByte();
			if (type == typeof(short)) return readShort();
			if (type == typeof(ushort)) return (ushort) readShort();
			if (type == typeof(char)) return readChar();
			if (type == typeof(int)) return readInt();
			if (type == typeof(uint)) return (uint) readInt();
			if (type == typeof(long)) return readLong();
			if (type == typeof(ulong)) return (ulong) readLong();
			if (type == typeof(float)) return readFloat();
			if (type == typeof(double)) return readDouble();
			// The only type reaching here that is not listed above is DateTime, stored in its
			// ToBinary form.
			return DateTime.FromBinary(readLong());
		}

		private String readString()
		{
			// Length-prefixed UTF-8, read as the writer's writeString wrote it; a length of 0
			// gives the empty string.
			byte[] bytes = new byte[readInt()];
			int done = 0;
			while (done < bytes.Length)
			{
				// Read may return fewer bytes than asked, so the loop continues until the buffer
				// is full; 0 means the stream ended early.
				int n = Read(bytes, done, bytes.Length - done);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				done += n;
			}
			return Encoding.UTF8.GetString(bytes);
		}

		private Type readClass()
		{
			return readClass(readUnsignedByte());
		}

		/// <summary>The class of a class tag already read.</summary>
		private Type readClass(int tag)
		{
			Type type = readClassOrNull(tag);
			if (type == null)
			{
				// The name is the last class this stream failed to resolve by value.
				throw new IOException("Class not found: " + fLastMissingClass);
			}
			return type;
		}

		private String fLastMissingClass;

		/// <summary>Reads a class written by writeClass; null when this side has no such class.</summary>
		private Type readClassOrNull()
		{
			return readClassOrNull(readUnsignedByte());
		}

		private Type readClassOrNull(int tag)
		{
			if (tag == IsengardObjectStreamConstants.kClassByID)
			{
				// May return null when the class with that id was not found on this side.
				return fClasses[readInt()];
			}
			if (tag != IsengardObjectStreamConstants.kClassByValue)
			{
				throw new IOException("Class expected, found tag " + tag);
			}
			String key = readString();
			// The wire name is mapped back to this side's type name before the lookup.
			String name = WireFormatClassNameMapper.mapWireToInternal(readString());
			Type type = findClass(key, name);
			if (type == null)
			{
				fLastMissingClass = name;
			}
			// Added even when null, because the writer numbered the class whether or not the
			// reader can find it.
			fClasses.Add(type);
			return type;
		}

		private Type findClass(String key, String name)
		{
			// With no loader, or when it throws or returns null, lookup falls back to the loaded
			// assemblies.
			if (fKeyedClassLoader != null)
			{
				try
				{
					Type type = fKeyedClassLoader.forName(key, name);
					if (type != null)
					{
						return type;
					}
				}
				catch (Exception)
				{
					// not known to the registered loaders: look among the loaded assemblies
				}
			}
			// Type.GetType with a name that is not assembly-qualified looks only in the calling
			// assembly and the core library, hence the scan of every loaded assembly below.
			Type found = Type.GetType(name);
			if (found != null)
			{
				return found;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				found = assembly.GetType(name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}
}

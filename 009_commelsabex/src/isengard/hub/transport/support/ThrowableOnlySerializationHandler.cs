using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.util.io;
using com.melsabex.util.feedback;
using com.melsabex.util.io;

namespace com.melsabex.isengard.hub.transport.support
{
	/// <summary>
	/// Serialization handler of the explicit serialization mode (KHandshakeOpcodes
	/// kOp_ExplicitSerializeMode): every message is written explicitly by the isengard object
	/// stream, and only exceptions travel as whole serialized objects. An exception that cannot
	/// be written or rebuilt arrives as a CannotDeserializePlaceholderException naming it.
	/// </summary>
	public class ThrowableOnlySerializationHandler : ISerializationHandler
	{
		private IModuleFeedbackChannel fFeedback;
		private Module fModule;

		public ThrowableOnlySerializationHandler(IModuleFeedbackChannel feedback, Module module)
		{
			fFeedback = feedback;
			fModule = module;
		}

		public virtual void serialize(ObjectOutputGlue output, Object obj, IKeyedClassLoader keyedClassLoader)
		{
			if (!(obj is Exception))
			{
				throw new SerializationNotSupportedException(obj);
			}
			sbyte[] bytes;
			try
			{
				bytes = toBytes(obj, keyedClassLoader);
			}
			catch (Exception e)
			{
				if (fFeedback != null)
				{
					fFeedback.debug(fModule, "Sending placeholder for exception that cannot be serialized: " + obj, e);
				}
				bytes = toBytes(new CannotDeserializePlaceholderException(obj.GetType().FullName + ": " + ((Exception) obj).Message), keyedClassLoader);
			}
			output.writeObject(bytes);
		}

		public virtual Object deserialize(ObjectInputGlue input, IKeyedClassLoader keyedClassLoader)
		{
			sbyte[] bytes = (sbyte[]) input.readObject();
			try
			{
				return new ObjectInputStreamWithLoader(new MemoryStream((byte[]) (Array) bytes), keyedClassLoader).readObject();
			}
			catch (Exception e)
			{
				if (fFeedback != null)
				{
					fFeedback.debug(fModule, "Cannot deserialize exception", e);
				}
				return new CannotDeserializePlaceholderException("Cannot deserialize exception: " + e.Message);
			}
		}

		private static sbyte[] toBytes(Object obj, IKeyedClassLoader keyedClassLoader)
		{
			MemoryStream bytes = new MemoryStream();
			new ObjectOutputStreamWithLoader(bytes, keyedClassLoader).writeObject(obj);
			return (sbyte[]) (Array) bytes.ToArray();
		}
	}
}

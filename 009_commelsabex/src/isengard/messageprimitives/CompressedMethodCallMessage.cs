/*
 * Method call message that encodes its parameter array as a compressed byte array when written and
 * decodes it when read.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.postofficehub.link.v1;
using System;
using System.Reflection;

namespace com.melsabex.isengard.messageprimitives
{
    public class CompressedMethodCallMessage : MethodCallMessage
    {
        private const long serialVersionUID = -4190349184669369276L;

        public CompressedMethodCallMessage()
        {
        }
        public CompressedMethodCallMessage(MethodInfo method, int interfaceVersion,
									 Object[] params_Renamed) : base(method, interfaceVersion, params_Renamed)
        {
            
        }

		protected internal override Object getParamsForWriting(IsengardObjectOutputStream out_Renamed,
									Object[] params_Renamed)
		{
			// Returns the compressed bytes as the object to write; getParamsForReading must undo
			// exactly this encoding.
			return com.melsabex.isengard.util.SerializationUtils.serializeObjectToCompressedByteArray(out_Renamed, params_Renamed);
		}
		
		protected internal override Object[] getParamsForReading(IsengardObjectInputStream in_Renamed,
									   Object params_Renamed)
		{
			// Expects the stored value to be the sbyte array the writing side produced, and casts
			// the decoded result back to Object[].
			return (Object[]) com.melsabex.isengard.util.SerializationUtils.getCompressedSerializedObjectFromByteArray(in_Renamed, (sbyte[]) params_Renamed);
		}

    }

}

/*
 * Message carrying one arbitrary data object after the AMessage header. It is compared and hashed
 * by that object alone.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.message;
using System;

namespace com.melsabex.isengard.message
{
    /// <summary>
    /// A general Data Transmission Message for the basic messaging example.  This class holds the
    /// data we send to the other side.
    /// </summary>
    public class DataMessage : AMessage
    {
        private const long serialVersionUID = 734193391583330195L;
        private Object fData;

        /// <summary>
        /// Used for deserialization; fData stays null until readExternal fills it.
        /// </summary>
        public DataMessage()
        {
        }
        public DataMessage(Object data)
            : base()
        {
            fData = data;
        }

        /// Gets the data object contained in this message.
        public virtual Object getData()
        {
            return fData;
        }

        public override bool Equals(Object obj)
        {
            if (obj == this)
            {
                return true;
            }
            if (!(obj is DataMessage))
            {
                return false;
            }
            DataMessage otherObject = (DataMessage)obj;
            // Header fields are ignored. Two messages are equal when both payloads are null or
            // when the other payload's Equals accepts this one's payload.
            if (otherObject.getData() == null)
            {
                return getData() == null;
            }
            else
            {
                return otherObject.getData().Equals(getData());
            }
        }

        public override int GetHashCode()
        {
            int result = 17;
            // Null data hashes to 629 (37 * 17). Otherwise the payload's own hash is added, which
            // keeps the hash in step with Equals.
            result = 37 * result + ((getData() == null) ? 0 : getData().GetHashCode()); ;
            return result;
        }

        public override string ToString()
        {
            return base.ToString() + " DataMessage: {" + fData + "}";
        }

        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            // The order must match readExternal: the header first, then the payload object.
            base.writeExternal(out_Renamed);
            out_Renamed.writeObject(fData);
        }

        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            base.readExternal(in_Renamed);
            fData = in_Renamed.readObject();
        }

    }
}

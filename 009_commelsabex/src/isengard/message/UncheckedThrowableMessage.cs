/*
 * Message that wraps an exception and writes it after the AMessage header. Comparison and hashing
 * look only at the exception's ToString text.
 */
using com.melsabex.dotnetglue.java.io;
using System;

namespace com.melsabex.isengard.message
{
    /// <summary>
    /// Contains a unchecked (i.e. a RunTimeException that does not have to be
    /// declared and caught) throwable from object space. This message is delivered
    /// in lieu of the regular message if there is an exception prior to sending
    /// the message.
    /// </summary>
    public class UncheckedThrowableMessage : AMessage
    {
        private const long serialVersionUID = 6288274189387182709L;
        private Exception fThrowable;

        /// <summary>
        /// Parameterless form used when the message is rebuilt from a stream; fThrowable is null
        /// until readExternal sets it.
        /// </summary>
        public UncheckedThrowableMessage()
        {
        }
        public UncheckedThrowableMessage(Exception throwable)
            : base()
        {
            fThrowable = throwable;
        }

        public virtual Exception getThrowable()
        {
            return fThrowable;
        }

        public override bool Equals(Object obj)
        {
            if (obj == this)
            {
                return true;
            }
            if (!(obj is UncheckedThrowableMessage))
            {
                return false;
            }
            UncheckedThrowableMessage otherObject = (UncheckedThrowableMessage)obj;
            // The header fields are not compared. Two messages are equal when both exceptions are
            // null or both render to the same string.
            if (otherObject.getThrowable() == null)
            {
                return getThrowable() == null;
            }
            else
            {
                return otherObject.getThrowable().ToString().Equals(
                                                            getThrowable().ToString());
            }
        }

        public override int GetHashCode()
        {
            int result = 17;
            // Built from the same string Equals uses, so equal messages get equal hashes. With no
            // exception the result is 17 * 37 = 629.
            result = 37 * result + ((getThrowable() == null) ? 0 : (getThrowable().ToString().GetHashCode()));
            return result;
        }

        public override string ToString()
        {
            return base.ToString() + " UnCheckedThrowableMessage: {" + fThrowable + "}";
        }

        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            // Writes the header and then the exception. readExternal mirrors this order, and the
            // two must stay in step.
            base.writeExternal(out_Renamed);
            out_Renamed.writeObject(fThrowable);
        }

        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            base.readExternal(in_Renamed);
            fThrowable = (Exception)in_Renamed.readObject();
        }
    }
}

using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub.link.v1;
using System;

namespace com.melsabex.isengard.message
{
    /// <summary>
    /// The base class for all messages sent through the PostOffice.
    /// All message classes need to be Externalizable otherwise they will be serialized
    /// using the default serialization mechanism.
    /// </summary>
    public abstract class AMessage : ExternalizableGlue, SerializableGlue
    {
        /// <summary>
        /// Bits packed into fFlags, each set and cleared on its own; 0x10 and above are unused.
        /// </summary>
        private const int kLatencyMask = 0x01;
        private const int kHubShouldDirectDeliver = 0x02;
        private const int kDeliverEvenIfClosed = 0x04;
        private const int kTraceMessage = 0x8;

        /// <summary>
        /// Shared placeholder source used until setSourceAddress or readAMessage replaces it.
        /// </summary>
        static private readonly Address sUnknownAddress = new Address(
                     new PostOfficeSpecifier("Unknown", "Unknown"), -1);

        private short fFlags;
        private short fSequenceNumber;
        /// <summary>
        /// A new message starts from the shared placeholder, so it is never null before sending.
        /// </summary>
        private Address fSourceAddress = sUnknownAddress;
        /** Host name where the message is sent from. */
        [NonSerialized()]
        private string fRemoteHost = "{Unknown}";

        public AMessage()
        {
            fFlags = 0;
        }

        public Address getSourceAddress()
        {
            return fSourceAddress;
        }

        /// <summary>Sets the source address of this message. This method should only
        /// get called by methods in the Introduce package.
        /// </summary>
        public void setSourceAddress(Address source)
        {
            fSourceAddress = source;
        }

        /// <summary>This allows the user to mark this as a message with low latency.
        /// </summary>
        public void setLowLatency()
        {
            // Example: with direct deliver already set (0x02), this makes fFlags 0x03.
            fFlags |= kLatencyMask;
        }

        public bool getLowLatency()
        {
            return (fFlags & kLatencyMask) != 0;
        }

        public void setShouldTrace()
        {
            fFlags |= kTraceMessage;
        }

        public bool getShouldTrace()
        {
            return (fFlags & kTraceMessage) != 0;
        }

        /// <summary>Allows individual message to control whether the hub should be
        /// allowed to deliver the message directly or not.
        /// 	</summary>
        public bool getHubShouldDirectDeliver()
        {
            return (fFlags & kHubShouldDirectDeliver) != 0;
        }

        /// <summary>Allows individual message to control whether the hub should be
        /// allowed to deliver the message directly or not.
        /// 	</summary>
        /// <param name="directDeliver">true to force Agent to hand the message to the
        /// 	leaf or root hub for delivery. false to allow Agent to deliver a
        /// 	message directly to the postOffice without going through the hub.
        /// This method is just for the sake of readability
        /// </param>
        public void setHubShouldDirectDeliver(bool directDeliver)
        {
            if (directDeliver)
            {
                fFlags |= kHubShouldDirectDeliver;
            }
            else
            {
                // ~0x02 clears only that bit and keeps the others.
                fFlags &= ~kHubShouldDirectDeliver;
            }
        }

        /// <summary>Allows a message to be delivered to a PostOffice that is in the
        /// process of shutting down or being removed.
        /// </summary>
        public void setDeliverIfClosed(bool deliverIfClosed)
        {
            if (deliverIfClosed)
            {
                fFlags |= kDeliverEvenIfClosed;
            }
            else
            {
                fFlags &= ~kDeliverEvenIfClosed;
            }
        }

        public bool isDeliverIfClosed()
        {
            return (fFlags & kDeliverEvenIfClosed) != 0;
        }

        public virtual void setRemoteHost(String remoteHost)
        {
            this.fRemoteHost = remoteHost;
        }

        public virtual String getRemoteHost()
        {
            return fRemoteHost;
        }

        public virtual void setSequenceNumber(short sequenceNumber)
        {
            this.fSequenceNumber = sequenceNumber;
        }

        public virtual short getSequenceNumber()
        {
            return fSequenceNumber;
        }
        public override string ToString()
        {
            return " UnknownMessageType: {" + GetType().FullName + "}";
        }
        public virtual String toString(Address destination)
        {
            // Example: "[src -> dst] UnknownMessageType: {...}".
            return "[" + fSourceAddress + " -> " + destination + "] " + ToString();
        }

        /// <summary>
        /// Wire order is source address, flags, sequence number; readAMessage must read in the same
        /// order.
        /// </summary>
        protected internal void writeAMessage(ObjectOutputGlue out_Renamed)
        {
            fSourceAddress.writeExternal(out_Renamed);
            out_Renamed.writeShort(fFlags);
            out_Renamed.writeShort(fSequenceNumber);
        }

        protected internal void readAMessage(ObjectInputGlue in_Renamed)
        {
            fSourceAddress = new Address();
            fSourceAddress.readExternal(in_Renamed);
            // Remembers the sender on the stream, presumably for objects read after the message
            // header.
            if (in_Renamed is IsengardObjectInputStream) {
                ((IsengardObjectInputStream) in_Renamed).setLastMessageSourceAddress(fSourceAddress);
            }
            fFlags = in_Renamed.readShort();
            fSequenceNumber = in_Renamed.readShort();
        }

        public virtual void writeExternal(ObjectOutputGlue out_Renamed)
        {
            writeAMessage(out_Renamed);
        }

        public virtual void readExternal(ObjectInputGlue in_Renamed)
        {
            readAMessage(in_Renamed);
        }
    }
}

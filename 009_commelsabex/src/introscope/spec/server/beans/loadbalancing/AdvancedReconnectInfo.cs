/*
 * Bundles a list of ReconnectInfo host-and-port entries with a timestamp and three boolean options
 * packed into one int of bit flags. The public constructor chains through the private ones: the
 * first copies the list and sets allow-send, and each later one sets one more flag. The stream
 * constructor and writeExternal share one layout: flags, then timestamp, then entry count, then
 * each entry. getConnection gives index-checked access to single entries, while getReconnectInfos
 * returns the stored array itself.
 */
using com.melsabex.dotnetglue.java.io;
using System;
using System.Text;
using com.melsabex.util.io;

using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;

namespace com.melsabex.introscope.spec.server.beans.loadbalancing
{
    ///
	/// <seealso cref= ReconnectInfo
	/// @since 3.0 </seealso>
	/// <seealso cref= InitialConnectionEvent
	/// </seealso>
    public class AdvancedReconnectInfo : IConstructorExternalizable
	{
		/// <summary>
		/// Bits are kThisComesFromAMom = 1, kStayConnected = 2 and kAllowDataSend = 4. For example,
		/// isMom true, stayConnected false and allowSend true gives 1 | 4 = 5.
		/// </summary>
		private int			fFlags;
		private ReconnectInfo[] fCollectorList;
		private long		fTimestamp; //ms since epoch

		//Flags
		private const int kThisComesFromAMom = 1;
		private const int kStayConnected = 2;
		private const int kAllowDataSend = 4;
        private AdvancedReconnectInfo(ReconnectInfo[] info, long timeStamp)
		{
            // Copies the caller's array, so later changes to that array do not reach this object.
            // A null array throws here. The flags start at 4 (allow-send only) before the chained
            // constructors adjust them.
            System.Array.Copy(info, 0, fCollectorList = new ReconnectInfo[info.Length], 0, info.Length);
            fFlags = kAllowDataSend;
			fTimestamp = timeStamp;
        }

        private AdvancedReconnectInfo(ReconnectInfo[] info, bool isMom, long timeStamp) : this(info, timeStamp)
        {
            setIsMom(isMom);
        }

        private AdvancedReconnectInfo(ReconnectInfo[] info, bool isMom, bool stayConnected, long timeStamp) : this(info, isMom, timeStamp)
        {
            setStayConnected(stayConnected);
        }

        public AdvancedReconnectInfo(ReconnectInfo[] info, bool isMom, bool stayConnected, bool allowSend, long timeStamp) : this(info, isMom, stayConnected, timeStamp)
        {
            setAllowSend(allowSend);
        }

        public AdvancedReconnectInfo(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            fFlags = in_Renamed.readInt();
            fTimestamp = in_Renamed.readLong();
            // The count read here sizes the array, and a negative count throws when the array is
            // allocated.
            fCollectorList = new ReconnectInfo[in_Renamed.readInt()];
            // If an entry's type cannot be loaded, the exception is swallowed. That slot and every
            // later slot are then left null.
            try
            {
                for (int a = 0; a < fCollectorList.Length; a++)
                {
                    fCollectorList[a] = (ReconnectInfo) in_Renamed.readObject();
                }
            }
            catch (System.TypeLoadException)
            {
                // Should never happen
            }
        }

        /*
            Externalizable implementation
         */
        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            // The layout matches the stream constructor: flags as an int, the timestamp as a long,
            // the entry count as an int, then one object per entry.
            out_Renamed.writeInt(fFlags);
            out_Renamed.writeLong(fTimestamp);
            out_Renamed.writeInt(fCollectorList.Length);
            for (int a = 0; a < fCollectorList.Length; a++)
            {
                out_Renamed.writeObject(fCollectorList[a]);
            }
        }

        public virtual void setIsMom(bool isMom)
        {
            setBit(isMom, kThisComesFromAMom);
        }

        public virtual bool getIsMom()
        {
            return (fFlags & kThisComesFromAMom) != 0;
        }

        public virtual void setStayConnected(bool stayConnected)
        {
            setBit(stayConnected, kStayConnected);
        }

        public virtual bool getStayConnected()
        {
            return (fFlags & kStayConnected) != 0;
        }

        public virtual void setAllowSend(bool allow)
        {
            setBit(allow, kAllowDataSend);
        }

        public virtual bool getAllowSend()
        {
            return (fFlags & kAllowDataSend) != 0;
        }

        /// <summary>
        /// Returns null for a null list or an index outside 0 to Length minus 1. For example, id 3
        /// on a three-entry list returns null.
        /// </summary>
        public virtual ReconnectInfo getConnection(int id)
        {
            if (fCollectorList == null || id < 0 || id >= fCollectorList.Length)
            {
                return null;
            }
            return fCollectorList[id];
        }

        public virtual int getNumConnections()
        {
            return fCollectorList.Length;
        }

        /// <summary>
        /// Sets or clears one flag and leaves the others unchanged. With fFlags = 5, setBit(false,
        /// 1) gives 5 &amp; ~1 = 4.
        /// </summary>
        private void setBit(bool flag, int bit)
        {
            if (flag)
            {
                fFlags |= bit;
            }
            else
            {
                fFlags &= ~bit;
            }
        }

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            buf.Append("{");
            for (int i = 0; i < fCollectorList.Length; i++)
            {
                ReconnectInfo ri = fCollectorList[i];
                buf.Append(ri.ToString());
                buf.Append(", ");
            }
            buf.Append("}@");
            buf.Append(getTimestamp());
            return buf.ToString();
        }
        public virtual long getTimestamp()
        {
            return fTimestamp;
        }

        /// <summary>
        /// Returns the internal array rather than a copy, so changes made by the caller alter this
        /// object.
        /// </summary>
        public virtual ReconnectInfo[] getReconnectInfos()
        {
            return fCollectorList;
        }
	}
}

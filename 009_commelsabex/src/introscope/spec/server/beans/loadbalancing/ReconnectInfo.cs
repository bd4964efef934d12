/*
 * Pairs a host name with a port for reconnecting. writeExternal writes a UTF string followed by an
 * int, and the stream constructor reads them back in that order.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.io;

using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;

namespace com.melsabex.introscope.spec.server.beans.loadbalancing
{
    public class ReconnectInfo : IConstructorExternalizable
	{
		/// <summary>
		/// A shared empty array for code that needs an empty ReconnectInfo list without allocating
		/// a new one.
		/// </summary>
		public static readonly ReconnectInfo[] kEmptyReconnectInfoArray = new ReconnectInfo[0];

		private string fHostName;
		private int fPort;

        public ReconnectInfo(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
        {
            fHostName = in_Renamed.readUTF();
            fPort = in_Renamed.readInt();
        }

        public ReconnectInfo(string hostName, int port)
		{
			fHostName = hostName;
			fPort = port;
		}
		public virtual string getReconnectHost()
		{
			return fHostName;
		}
		public virtual int getReconnectPort()
		{
			return fPort;
		}
        public override string ToString()
        {
            return getReconnectHost() + "@" + getReconnectPort().ToString();
        }

        public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
        {
            out_Renamed.writeUTF(fHostName);
            out_Renamed.writeInt(fPort);
        }
	}
}

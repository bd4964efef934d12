/*
 * Wraps one client connection together with the failover policy and the locator of the server it
 * reached. It forwards bean registration, connection state, post office access and forced teardown
 * to that connection. It also reports whether the connection goes to the policy's failback server.
 */
using System;
using com.melsabex.isengard.api;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.introscope.agent.connection
{
    public class ConnectedServer
    {
        public ConnectedServer(IsengardClientConnection connection, IServerFailoverPolicy policy, ServerInstanceLocator serverLocator)
        {
            fIsengardConnection = connection;
            fServerFailoverPolicy = policy;
            fServerLocator = serverLocator;
        }

        public virtual void addBean(Type beanClass, Object param)
        {
            fIsengardConnection.addBean(beanClass, param);
        }
        public virtual bool isConnected()
        {
            return fIsengardConnection.isConnected();
        }

        public virtual bool isConnectedToPrimaryEM()
        {
            // A server that is not connected is never treated as primary, whatever its locator
            // says.
            if (!isConnected())
            {
                return false;
            }
            // Primary means the failover policy's failback server. A match needs an equal port and
            // a case-sensitive equal host name, so "em1" on port 5001 matches "em1":5001 but not
            // "EM1":5001.
            String primaryHost = getFailoverPolicy().getFailbackServer().getHostName();
            int primaryPort = getFailoverPolicy().getFailbackServer().getPort();
            String connectedHost = getServerLocator().getHostName();
            int connectedPort = getServerLocator().getPort();
            return primaryHost.Equals(connectedHost) && primaryPort == connectedPort;
        }

        public virtual ServerInstanceLocator getServerLocator()
        {
            return fServerLocator;
        }

        private IServerFailoverPolicy getFailoverPolicy()
        {
            return fServerFailoverPolicy;
        }

        public virtual PostOffice getPostOffice()
        {
            return fIsengardConnection.getPostOffice();
        }

        public virtual void forceDisconnect()
        {
            fIsengardConnection.tearDownConnection();
        }

        private IServerFailoverPolicy fServerFailoverPolicy;
        private ServerInstanceLocator fServerLocator;
        private IsengardClientConnection fIsengardConnection;
    }

}

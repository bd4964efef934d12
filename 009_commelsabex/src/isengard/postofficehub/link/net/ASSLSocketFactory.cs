/*
 * Base for socket factories that also hand out an SSL context. It keeps the properties and
 * feedback channel given at construction and reads a server id from the "client.current.serverId"
 * property. On the first getSSLContext call it builds the SSLContextGlue from a copy of those
 * properties, that server id and the feedback channel. Subclasses supply the four createSocket
 * overloads and may override getSocketType, which the constructor already calls for its debug
 * message.
 */
namespace com.melsabex.isengard.postofficehub.link.net
{
    using com.melsabex.dotnetglue.javax.net.ssl;
    using com.melsabex.isengard.util;
    using com.melsabex.util.feedback;
    using com.melsabex.util.properties;
    using System;
    using System.Net;
    using System.Net.Security;

    public abstract class ASSLSocketFactory : ISSLSocketFactory, ISocketFactory
    {
        /// <summary>
        /// Shared by every instance made with the one-argument constructor; getProperties hands out
        /// copies, so callers of that method cannot change it.
        /// </summary>
        private static readonly IndexedProperties kEmptyProperties = new IndexedProperties();
        private static readonly Module sModule = Module.kIsengardMessaging;

        private IndexedProperties fProperties;
        private IModuleFeedbackChannel fFeedback;
        private SSLContextGlue fContext;
        private string fServerId;
        private string[] fCipherSuites;

        public ASSLSocketFactory(IModuleFeedbackChannel feedback) : this(kEmptyProperties, feedback)
        {
        }

        /// <param name="properties"> a properties used by the socket factories. Might not be null.
        /// </param>
        public ASSLSocketFactory(IndexedProperties properties, IModuleFeedbackChannel feedback)
        {
            com.melsabex.isengard.util.parameter.CheckParameter.notNull("Properties", properties);
            com.melsabex.isengard.util.parameter.CheckParameter.notNull("Feedback Channel", feedback);

            // The reference is kept as given, not copied, so later changes the caller makes to
            // this object show up in getProperties and in the SSL context if it is built
            // afterwards.
            fProperties = properties;
            fFeedback = feedback;

            fServerId = properties.getProperty("client.current.serverId");

            // getSocketType is virtual, so a subclass override already answers here even though
            // the subclass constructor has not run yet; an HttpsTunnelingSocketFactory logs
            // "Creating https tunneling client socket factory."
            if (feedback.isDebugEnabled(sModule))
            {
                feedback.debug(sModule, "Creating " + getSocketType() + " client socket factory.");
            }
        }


        protected string getServerId()
        {
            return fServerId;
        }


        /// <summary>
        /// Gets the cipher suites.
        /// </summary>
        /// <returns>The cipher suites.</returns>
        public string[] getCipherSuites()
        {
            return fCipherSuites;
        }

        private const string fSSLStorePath = "introscope.ssl.storepath";


        /// <returns>an <code>SSLContextGlue</code> object
        /// </returns>
        public SSLContextGlue getSSLContext()
        {
            // The context is built once and cached. If creation throws, fContext stays null and
            // the next call tries again; any exception is wrapped in a plain Exception with the
            // cause attached.
            if (fContext == null)
            {
                try
                {
                    fContext = SSLUtils.createSSLContext(getProperties(), getFeedbackChannel(), fServerId);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to create SSLContext", e);
                }
            }

            return fContext;
        }

        public virtual string getSocketType()
        {
            return "unknown";
        }

        protected internal IndexedProperties getProperties()
        {
            IndexedProperties copy = new IndexedProperties();
            copy.putAll(fProperties);

            return copy;
        }

        protected internal IModuleFeedbackChannel getFeedbackChannel()
        {
            return fFeedback;
        }

        protected internal Module getModule()
        {
            return sModule;
        }

        public abstract com.melsabex.dotnetglue.java.net.SocketGlue createSocket(IPAddress param1, int param2);

        public abstract com.melsabex.dotnetglue.java.net.SocketGlue createSocket(IPAddress param1, int param2, IPAddress param3, int param4);

        public abstract com.melsabex.dotnetglue.java.net.SocketGlue createSocket(string param1, int param2);

        public abstract com.melsabex.dotnetglue.java.net.SocketGlue createSocket(string param1, int param2, IPAddress param3, int param4);
    }

}

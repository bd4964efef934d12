/*
 * Base for plain, non-SSL socket factories. It checks that the properties and feedback channel are
 * not null, keeps both, and logs its own creation when debugging is on. The four createSocket
 * overloads and the socket type name are left to subclasses.
 */
namespace com.melsabex.isengard.postofficehub.link.net
{
    using com.melsabex.util.feedback;
    using com.melsabex.util.properties;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    using com.melsabex.dotnetglue.java.net;
    using com.melsabex.isengard.util.parameter;


    public abstract class ASocketFactory : ISocketFactory
    {
        private static readonly IndexedProperties kEmptyProperties = new IndexedProperties();
        private static readonly Module sModule = Module.kIsengardMessaging;

        private IndexedProperties fProperties;
        private IModuleFeedbackChannel fFeedback;

        /// <summary>
        /// Uses the shared static empty properties object, so every factory built this way shares
        /// that one instance.
        /// </summary>
        public ASocketFactory(IModuleFeedbackChannel feedback) : this(kEmptyProperties, feedback)
        {
        }

        /// <param name="properties"> a properties used by the socket factories. Might not be null.
        /// </param>
        public ASocketFactory(IndexedProperties properties, IModuleFeedbackChannel feedback)
        {
            CheckParameter.notNull("Properties", properties);
            CheckParameter.notNull("Feedback Channel", feedback);

            fProperties = properties;
            fFeedback = feedback;

            if (feedback.isDebugEnabled(sModule))
            {
                // Because getSocketType is virtual, the message names the subclass type; for
                // DefaultSocketFactory it reads "Creating default client socket factory."
                feedback.debug(sModule, "Creating " + getSocketType() + " client socket factory.");
            }
        }


        public virtual string getSocketType()
        {
            return "unknown";
        }

        protected internal IndexedProperties getProperties()
        {
            // Returns a fresh copy on each call, so changes a subclass makes to the result never
            // reach fProperties or the shared empty instance.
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

        public abstract SocketGlue createSocket(IPAddress param1, int param2, IPAddress param3, int param4);

        public abstract SocketGlue createSocket(string param1, int param2);

        public abstract SocketGlue createSocket(IPAddress param1, int param2);

        public abstract SocketGlue createSocket(string param1, int param2, IPAddress param3, int param4);
    }

}

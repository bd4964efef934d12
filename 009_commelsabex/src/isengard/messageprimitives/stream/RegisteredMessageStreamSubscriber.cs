using com.melsabex.isengard.registry;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.util.tree;

namespace com.melsabex.isengard.messageprimitives.stream
{
    /// <summary> This extension of the MessageStreamSubscriber class, can retrieve subscriptions to a
    /// given stream from a registered service in the registry.
    /// It has a subscriveTo method which can take either a PostOffice address of a
    /// stream publisher, or the name of the service assigned in the registry by a
    /// RegisteredMessageStreamPublisher.
    /// 
    /// </summary>
    /// <seealso cref="MessageStreamSubscriber">
    /// </seealso>
    public class RegisteredMessageStreamSubscriber : MessageStreamSubscriber
    {
        /// <summary> This method is a constructor for the RegisteredMessageStreamSubscriber class.
        /// The method serves to establish an instance of the RegisteredMessageStreamSubscriber class,
        /// and establish its postOffice.
        /// 
        /// </summary>
        /// <param name="po"></param>
        public RegisteredMessageStreamSubscriber(PostOffice po)
            : base(po)
        {
        }

        /// <summary> This method subscribes to a service with the given name.
        /// 
        /// </summary>
        /// <param name="serviceName">the directory name
        /// </param>
        /// <param name="callHandler">the proxy object implementing the needed interface
        /// </param>
        /// <exception cref="DirectoryServiceException">
        /// if the named entry doesn't exist
        /// </exception>
        public virtual void subscribeTo(System.String serviceName, IMessageStream callHandler)
        {
            // The name is resolved in the registry at call time, and the resulting address is then
            // subscribed to like a direct address.
            subscribeTo(getAddress(serviceName), callHandler);
        }

        private Address getAddress(System.String serviceName)
        {
            IRegistryService registry = getPostOffice().getRegistry();
            RegistryEntry theEntry;
            try
            {
                // Uses the same name form as RegisteredMessageStreamPublisher, so "a" and "/a"
                // both look up "/stream/a". An empty name throws.
                if (serviceName[0] != '/')
                {
                    theEntry = registry.getEntry(new DirectoryPath("/stream/" + serviceName));
                }
                else
                {
                    theEntry = registry.getEntry(new DirectoryPath("/stream" + serviceName));
                }
            }
            catch (InvalidPathException e)
            {
                // A missing path is reported as EntryNotFoundException carrying the path.
                throw new EntryNotFoundException(e.getPath());
            }
            return theEntry.getAddress();
        }
    }
}

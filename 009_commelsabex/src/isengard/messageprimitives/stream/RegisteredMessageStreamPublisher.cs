using System;
using com.melsabex.dotnetglue.java.util;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.messageprimitives.stream;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.util.tree;
using com.melsabex.util.exception;
using com.melsabex.util.io;

namespace com.melsabex.isengard.messageprimitives.stream
{
    /// <summary> The RegisteredMessageStreamPublisher extends MessageStreamPublisher by adding
    /// support for registering with the registry.
    /// 
    /// </summary>
    public class RegisteredMessageStreamPublisher : MessageStreamPublisher
    {
        /// <summary> The close method of the RegisteredMessageStreamPublisher class is overridden
        /// to solicit a removal of the registration of the publishing stream in the
        /// registry.
        /// </summary>
        public override void close()
        {
            // The registry entry is removed before the base sends its close message and closes the
            // mailbox.
            unregisterStream();
            base.close();
        }

        /// <summary> The name under which the stream is registered in the registry.
        /// </summary>
        private System.String fServiceName;

        /// <summary>
        /// Whether the subscriptions are finished.
        /// </summary>
        private volatile bool fSubscriptionsComplete;

        /// <summary>
        /// Users may wait for subscribers - this provides the mechanism.
        /// </summary>
        private Semaphore fWaitForSubscriptions;

        /// <summary> Constructor, constructs an instance of the RegisteredMessagestreamPublisher.
        /// When the instance is created it automatically gets a spot in the lookup
        /// service.
        /// 
        /// </summary>
        /// <param name="po">the PostOffice this object is to register on
        /// </param>
        /// <param name="streamName">the directory name under SNS where the service is to
        /// be stored, leave off forward slash
        /// </param>
        /// <param name="interfaceName">the class representing the shared interface to stream
        /// </param>
        /// <param name="securityGroup">list of ou's that are allowed to use directory.  Null
        /// implies that all can use it, but the entry can be changed by
        /// authorized criteria.
        /// </param>
        /// <exception cref="InvalidIsengardInterface">
        /// if interfaceName doesn't implement 
        /// IMessageStreamPublisherService or MessageStreamPublisher
        /// </exception>
        /// <exception cref="DirectoryServiceException">
        /// if there is an error accessing
        /// the lookup service
        /// </exception>
        public RegisteredMessageStreamPublisher(PostOffice po, System.String streamName,
                                                System.Type interfaceName, MapGlue properties,
                                                System.String[] securityGroup)
            : base(po, interfaceName)
        {
            // The semaphore starts with zero permits, so the constructor blocks until
            // SubscriptionsFinished releases one.
            fWaitForSubscriptions = new Semaphore(0);
            lock (this)
            {
                // An empty name throws IndexOutOfRangeException here. Both "a" and "/a" give
                // "/stream/a".
                if (streamName[0] == '/')
                {
                    fServiceName = "/stream" + streamName;
                }
                else
                {
                    fServiceName = "/stream/" + streamName;
                }
                fSubscriptionsComplete = false;
            }
            // A null group list opens access to all groups; otherwise only the listed groups are
            // granted access.
            if (securityGroup == null)
            {
                allowAllGroupsToAccess();
            }
            else
            {
                setGroupAccess(securityGroup);
            }
            // The stream is registered before waiting, so subscribers can find it. The constructor
            // does not return until SubscriptionsFinished is called from another thread.
            registerStream(properties);
            waitForSubscriptions();
        }

        /// <summary> Constructor, constructs an instance of a RegisteredMessageStreamPublisher.
        /// This constructor acts very much like the constructor with arguments
        /// (PostOffice po,String streamName,Class interfaceName,
        /// String[] securityGroup), except it always gives the publisher's stream
        /// an empty set of MapGlue and adds the file to SNS.
        /// 
        /// </summary>
        /// <param name="po">the PostOffice this object is to register on
        /// </param>
        /// <param name="serviceName">the directory name under SNS where the service is to
        /// be stored
        /// </param>
        /// <param name="interfaceName">the class representing the shared interface to stream
        /// </param>
        /// <param name="securityGroup">the array of Strings representing OUs that may use
        /// the stream
        /// </param>
        /// <exception cref="DirectoryServiceException">if there is an error accessing
        /// the lookup service
        /// </exception>
        /// <exception cref="InvalidIsengardInterface">if interfaceName doesn't implement 
        /// IMessageStreamPublisherService or MessageStreamPublisher
        /// </exception>
        public RegisteredMessageStreamPublisher(PostOffice po, System.String serviceName,
                                                System.Type interfaceName, System.String[] securityGroup)
            : this(po, serviceName, interfaceName, new HashMapGlue(), securityGroup)
        {
        }

        /// <summary> The registerStream method simply registers the information on the
        /// publishing stream.
        /// 
        /// </summary>
        private void registerStream(MapGlue properties)
        {
            /* get the registry service */
            IRegistryService registry = getPostOffice().getRegistry();
            /* build the registry entry */
            RegistryEntry theEntry = new RegistryEntry();
            theEntry.setAddress(getAddress());
            theEntry.setProperties(properties);
            /* register the service */
            registry.addEntry(getPostOffice().getSpecifier(), new DirectoryPath(fServiceName), theEntry);
        }

        /// <summary> The unregisterStream method simply solicits the removal of the registration
        /// for a publisher from the registry.
        /// </summary>
        private void unregisterStream()
        {
            try
            {
                IRegistryService registry = getPostOffice().getRegistry();
                // Removes the entry by path only; it does not check which address is registered
                // there.
                registry.deleteEntry(new DirectoryPath(fServiceName));
            }
            catch (InvalidPathException iEx)
            {
            }
            catch (ConnectionException cEx)
            {
            }
        }

        /// <summary>
        /// Add user defined code for when subscriptios are finished.
        /// </summary>
        protected internal virtual void subscriptionsFinished()
        { }

        /// <summary>
        /// Publishers may wait for subscribers.
        /// </summary>
        private void waitForSubscriptions()
        {
            // The flag is rechecked after each acquire, so the loop exits only once subscriptions
            // are marked complete.
            while (!fSubscriptionsComplete)
            {
                try
                {
                    fWaitForSubscriptions.acquire();
                }
                catch (System.Threading.ThreadInterruptedException e)
                {
                    // An interrupt during the wait aborts construction with
                    // UnexpectedExceptionError.
                    throw new UnexpectedExceptionError(e);
                }
            }
        }
        /// <summary>
        /// Subscription mechanism
        /// </summary>
        public override void SubscriptionsFinished()
        {
            lock (this)
            {
                // The flag is set before the release, so the woken waiter sees true and leaves its
                // loop; the hook also runs before the release.
                fSubscriptionsComplete = true;
                subscriptionsFinished();
                fWaitForSubscriptions.release();
            }
        }
    }
}

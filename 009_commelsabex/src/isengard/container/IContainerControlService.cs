/*
 * Declares a container control message service that shuts the container down and adds, updates or
 * removes beans by descriptor.
 */
using com.melsabex.isengard.container.beans;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.isengard.container
{
    public interface IContainerControlService : IMessageService
    {
        void shutdownContainer();

        void addBean(IsengardBeanDescriptor bean);

        object updateBean(IsengardBeanDescriptor bean, object data);

        void removeBean(IsengardBeanDescriptor bean);
    }
}

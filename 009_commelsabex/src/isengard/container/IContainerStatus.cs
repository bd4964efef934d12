/*
 * Declares a message stream of container events for bean activation, passivation and change, each
 * carrying the bean's descriptor.
 */
using com.melsabex.isengard.container.beans;
using com.melsabex.isengard.messageprimitives.stream;

namespace com.melsabex.isengard.container
{
    public interface IContainerStatus : IMessageStream
    {
        void onBeanActivated(IsengardBeanDescriptor bean);

        void onBeanPassivated(IsengardBeanDescriptor bean);

        void onBeanChange(IsengardBeanDescriptor bean);
    }
}

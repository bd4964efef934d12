/*
 * Declares a set-up step that takes thread name fragments and the connection direction, and a
 * matching tear-down step.
 */
namespace com.melsabex.isengard.postofficehub.link.v1
{
    public interface IMessageDeliveryStrategy
    {
        void setUp(string incomingThreadNameFragment, string outgoingNameFragment,
            bool outgoingConnection);

        void tearDown();
    }
}

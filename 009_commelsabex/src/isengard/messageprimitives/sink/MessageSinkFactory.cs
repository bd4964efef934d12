/*
 * Creates a client that finds the sink registered for the given interface, starts publishing and
 * returns the publisher proxy.
 */
namespace com.melsabex.isengard.messageprimitives.sink {
public class MessageSinkFactory {
	public static object getSink(melsabex.isengard.postoffice.PostOffice po, System.Type clazz) {
		RegisteredMessageSinkClient sinkClient=new RegisteredMessageSinkClient(po, clazz);
		sinkClient.startPublishing();
		return sinkClient.getPublisher();
	}
}
}

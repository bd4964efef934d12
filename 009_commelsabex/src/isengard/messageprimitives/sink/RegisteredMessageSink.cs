/*
 * Sink that also advertises itself in the registry. Its name is /sink/ plus the interface's full
 * name, optionally followed by /path, and the entry records its address and interface name. Every
 * constructor registers after the sink is fully set up. close removes the entry before closing the
 * sink itself.
 */
namespace com.melsabex.isengard.messageprimitives.sink {
public class RegisteredMessageSink : MessageSink {
	private string fServiceName = null;
	public RegisteredMessageSink(melsabex.isengard.postoffice.PostOffice po, System.Type sinkInterface, string path, ISinkNotification controlChannel) : base(po, sinkInterface, controlChannel) {
		// Example: interface a.b.IFoo with path "east" registers at /sink/a.b.IFoo/east, and
		// RegisteredMessageSinkClient builds the same name for its lookup.
		fServiceName = "/sink/" + sinkInterface.FullName + "/" + path;
		registerService();
	}
	public RegisteredMessageSink(melsabex.isengard.postoffice.PostOffice po, System.Type sinkInterface, ISinkNotification controlChannel) : base(po, sinkInterface, controlChannel) {
		fServiceName = "/sink/" + sinkInterface.FullName;
		registerService();
	}
	public RegisteredMessageSink(melsabex.isengard.postoffice.PostOffice po, System.Type sinkInterface) : base(po, sinkInterface) {
		fServiceName = "/sink/" + sinkInterface.FullName;
		registerService();
	}
	private void registerService() {
		melsabex.isengard.registry.RegistryEntry entry = new melsabex.isengard.registry.RegistryEntry();
		melsabex.isengard.registry.IRegistryService registry = getPostOffice().getRegistry();
		entry.setAddress(getAddress());
		// The interface property records which sink interface this entry serves.
		entry.setProperty(melsabex.isengard.messageprimitives.service.MessageService.kRegistryInterfaceProperty, getSinkClass().FullName);
		registry.addEntry(getAddress().getPostOffice(), new melsabex.isengard.util.tree.DirectoryPath(fServiceName), entry);
	}
	public override void close() {
		unregisterService();
		base.close();
	}
	private void unregisterService() {
		try {
			melsabex.isengard.registry.IRegistryService registry = getPostOffice().getRegistry();
			// A missing entry or a lost connection is ignored so that close still completes.
			registry.deleteEntry(new melsabex.isengard.util.tree.DirectoryPath(fServiceName));
		}
		catch (melsabex.isengard.util.tree.InvalidPathException) {
		}
		catch (ConnectionException) {
		}
	}
	
	override public string ToString() {
		return fServiceName + " (" + getSinkClass().FullName + ")";
	}
}
}

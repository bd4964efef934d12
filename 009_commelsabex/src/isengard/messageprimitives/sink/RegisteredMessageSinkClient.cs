/*
 * Sink client that finds its sink's address in the registry under the same name
 * RegisteredMessageSink registers, then sets it as the service address. A path the registry
 * rejects is reported as EntryNotFoundException.
 */
namespace com.melsabex.isengard.messageprimitives.sink {
public class RegisteredMessageSinkClient : MessageSinkClient {
	public RegisteredMessageSinkClient(melsabex.isengard.postoffice.PostOffice po, System.Type clazz, string path) : base(po, clazz, null) {
		melsabex.isengard.registry.IRegistryService registry=po.getRegistry();
		melsabex.isengard.registry.RegistryEntry entry;
		// Both constructors pass a null address to the base and fill it in only after the registry
		// lookup succeeds.
		string name = "/sink/" + clazz.FullName + "/" + path;
		try {
			entry=registry.getEntry(new melsabex.isengard.util.tree.DirectoryPath(name));
		}
		catch (melsabex.isengard.util.tree.InvalidPathException ex) {
			throw new melsabex.isengard.util.tree.EntryNotFoundException(ex.getPath());
		}
		base.setServiceAddress(entry.getAddress());
	}
	public RegisteredMessageSinkClient(melsabex.isengard.postoffice.PostOffice po, System.Type clazz) : base(po, clazz, null) {
		melsabex.isengard.registry.IRegistryService registry=po.getRegistry();
		melsabex.isengard.registry.RegistryEntry entry;
		string name = "/sink/" + clazz.FullName;
		try {
			entry=registry.getEntry(new melsabex.isengard.util.tree.DirectoryPath(name));
		}
		catch (melsabex.isengard.util.tree.InvalidPathException ex) {
			throw new melsabex.isengard.util.tree.EntryNotFoundException(ex.getPath());
		}
		base.setServiceAddress(entry.getAddress());
	}
}
}

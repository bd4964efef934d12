namespace com.melsabex.isengard.messageprimitives.synchronizer
{
	
	using com.melsabex.isengard.registry;
	using com.melsabex.isengard.postoffice;
	using com.melsabex.isengard.messageprimitives.stream;
	using com.melsabex.isengard.util.tree;
	
	/// <summary> A RegisteredMessageSynchronizer is a MessageSynchronizer which registers
	/// itself in the registry under '/stream' followed by the given name, so that
	/// subscribers can look up its address.
	/// 
	/// </summary>
	/// <seealso cref="MessageSynchronizer">
	/// </seealso>
	public class RegisteredMessageSynchronizer:MessageSynchronizer
	{
		/// <summary> The close method of the com.melsabex.isengard.messageprimitives.synchronizer.RegisteredMessageSynchronizer class is overridden
		/// to solicit a removal of the registration of the publishing stream with the SNS tree.
		/// </summary>
		
		public override void  close()
		{
			// The registry entry is removed before closing, so lookups stop finding an address
			// that is being shut down.
			unregisterService();
			base.close();
		}
		/* hosting location -> inherited */
		private System.String fServiceName;
		
		/// <summary> Constructor, which instantiates a new MessageSynchronizer on a given
		/// postoffice for a certain interface, using a given name to register
		/// the new service.  Through the registering process any Subscribers 
        /// who want this publisher's stream will retrieve the publisher's address.
		/// 
		/// </summary>
		/// <param name="po">the postoffice to associate with
		/// </param>
		/// <param name="intefaceName">the type of interface being synchronized
		/// </param>
		/// <param name="name">the name appended to '/stream' where to host this synchronizer
		/// </param>
		public RegisteredMessageSynchronizer(PostOffice po, System.Type intefaceName, System.String name):base(po, intefaceName)
		{
			// The name is appended without a separator: "abc" gives "/streamabc" and "/abc" gives
			// "/stream/abc".
			fServiceName = "/stream" + name;
			// Registration runs in the constructor, so a registry failure propagates and no object
			// is returned.
			registerService();
		}
		
		private void  registerService()
		{
			/* get the registry service */
			IRegistryService registry = getPostOffice().getRegistry();
			/* build the registry entry */
			RegistryEntry theEntry = new RegistryEntry();
			// The registered address is the publisher mailbox, not the sink address.
			theEntry.setAddress(getAddress());
			/* register the service */
			registry.addEntry(getPostOffice().getSpecifier(), new DirectoryPath(fServiceName), theEntry);
		}
		
		private void  unregisterService()
		{
			// A missing entry or a lost connection is ignored, so close always goes on to close
			// the base.
			try
			{
				IRegistryService registry = null;
				registry = getPostOffice().getRegistry();
				registry.deleteEntry(new DirectoryPath(fServiceName));
			}
			catch (InvalidPathException)
			{
			}
            catch (ConnectionException)
            {
            }
		}
	}
}

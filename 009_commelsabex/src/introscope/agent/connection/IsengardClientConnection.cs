/*
 * Wraps one Isengard client, built when the object is constructed, and exposes connecting,
 * teardown, the main post office and adding beans to the controller container. The constructor
 * stores the feedback channel and connection listener before building the client, because client
 * creation reads both fields. The host:port string is formed once from the server locator. All
 * other methods delegate to the stored client.
 */
namespace com.melsabex.introscope.agent.connection
{
	using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
	using ICatalogService_Fields = com.melsabex.isengard.catalog.server.ICatalogService_Fields;
	using IIsengardClient = com.melsabex.isengard.api.IIsengardClient;
	using IsengardClient = com.melsabex.isengard.api.IsengardClient;
	using ServerInstanceLocator = com.melsabex.isengard.api.ServerInstanceLocator;
	using TransportConfiguration = com.melsabex.isengard.api.TransportConfiguration;
	using BeanContainerCore = com.melsabex.isengard.container.BeanContainerCore;
	using IsengardBeanDescriptor = com.melsabex.isengard.container.beans.IsengardBeanDescriptor;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using IThreadFactory = com.melsabex.util.thread.IThreadFactory;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	public class IsengardClientConnection
	{
		private IModuleFeedbackChannel fFeedback;
		private IsengardClient fIsengardClient;
		private IIsengardClient fConnectionListener;
		private string fClientTransportString;

		/// <summary>
		/// A null or blank credential is accepted here and replaced with a fixed default inside
		/// createClient.
		/// </summary>
		public IsengardClientConnection(TransportConfiguration transportConfig, ServerInstanceLocator serverLocator, string credential, IThreadFactory threadFactory, IModuleFeedbackChannel feedback, IndexedProperties properties, IIsengardClient connectionListener)
		{
			fFeedback = feedback;
			fConnectionListener = connectionListener;
			// Must come after the two assignments above: createClient passes fConnectionListener
			// and, through getFeedbackChannel, fFeedback to the client, so reordering would hand
			// it nulls.
			fIsengardClient = createClient(transportConfig, serverLocator, threadFactory, properties, credential);
			// For host "alpha" and port 5001 this gives "alpha:5001".
			fClientTransportString = serverLocator.getHostName() + ":" + serverLocator.getPort();
		}

		public virtual void connect()
		{
			// Registry caching is switched off before connect so the setting is in place when the
			// connection starts.
			fIsengardClient.setCacheRegistry(false);

			fIsengardClient.connect();
		}

		public virtual PostOffice getPostOffice()
		{
			return fIsengardClient.getMainPO();
		}

		public virtual void tearDownConnection()
		{
			fIsengardClient.close();
		}

		public virtual string getClientTransportString()
		{
			return fClientTransportString;
		}

		public virtual void addBean(System.Type beanClass, object param)
		{
			// The bean always goes to the container named by kControllerContainerName, with param
			// attached as its instance data.
			IsengardBeanDescriptor d = IsengardBeanDescriptor.getInitialBeanDescriptor(ICatalogService_Fields.kControllerContainerName, beanClass);
			d.setInstanceData(param);

			BeanContainerCore container = fIsengardClient.getBeanContainer();
			container.addBean(d);
		}

		private IsengardClient createClient(TransportConfiguration transportConfig, ServerInstanceLocator serverLocator, IThreadFactory threadFactory, IndexedProperties properties, string credential)
		{
			// Whitespace-only input such as "  " trims to length 0 and also gets the default.
			if (credential == null || credential.Trim().Length == 0)
			{
				credential = "<default-agent-credential>";
			}
			// The class loader comes from the runtime type of this object, which may be a
			// subclass.
			return new IsengardClient(getFeedbackChannel(), properties, "Agent", credential, transportConfig, serverLocator, fConnectionListener, ClassGlue.getClassLoader(this.GetType()), threadFactory);
		}

		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}

		public virtual bool isConnected()
		{
			return fIsengardClient != null && fIsengardClient.isConnected();
		}

	}

}

namespace com.melsabex.jip
{
	/// <summary>
	/// Marker interface identifying a set of type specific properties passed to the
	/// underlying transport constructor.  These interfaces contain get/set pairs which
	/// are introspected and initialized by the melsabex beanfactory.
	/// </summary>
	public interface IJIPTransportProperties{
		
		/// <summary>
		/// Names the transport type these properties belong to.
		/// </summary>
		string IJIPTransportProperties_getType();
	}
}

namespace com.melsabex.isengard.messageprimitives.stream
{
	using System.Reflection;

	/// <summary> A RawStreamPublisher allows you to publish messages which weren't created from a proxy.
	/// 
	/// A RawStreamPublisher names what it publishes.  This object could be made from a
	/// IMessageStreamPublisher 
	/// 
	/// </summary>
	public interface IRawStreamPublisher : IMessageStreamPublisherService
	{
		/// <summary> Publishes a void method call -- the same style as MessageStreamPublisher.
		/// 
		/// </summary>
		/// <param name="method">the method as a MethodInfo object
		/// </param>
		/// <param name="params">the objects supplied as method parameters
		/// </param>
		void sendData(MethodInfo method, object[] params_Renamed);
	}
}

/*
 * Plain, uncompressed call message sent by the service client. It adds no state and hands the
 * method, interface version and arguments to its base.
 */
using System.Reflection;
namespace com.melsabex.isengard.messageprimitives.service
{
	public class MessageServiceCallMessage : MethodCallMessage
	{
		private const long serialVersionUID = 4578983175096483123L;
		
		public MessageServiceCallMessage()
		{
		}
		
		public MessageServiceCallMessage(MethodInfo method, int interfaceVersion, object[] params_Renamed) : base(method, interfaceVersion, params_Renamed)
		{
		}
	}
}

/*
 * Call message used for compressed service interfaces. It adds nothing to its base and passes the
 * method, interface version and arguments straight through.
 */
using System.Reflection;
namespace com.melsabex.isengard.messageprimitives.service
{
	public class CompressedMessageServiceCallMessage : CompressedMethodCallMessage
	{
		
		private const long serialVersionUID = 6351041197031419969L;
		
		public CompressedMessageServiceCallMessage()
		{
		}
		
		public CompressedMessageServiceCallMessage(MethodInfo method, int interfaceVersion, object[] params_Renamed) : base(method, interfaceVersion, params_Renamed)
		{
		}
	}
}

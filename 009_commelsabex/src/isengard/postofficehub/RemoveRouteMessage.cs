/*
 * Routing message that names one post office specifier. The specifier is written after the base
 * message fields in writeExternal and read back in the same order by readExternal, so the two
 * methods must stay in step.
 */
using com.melsabex.isengard.postoffice;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.isengard.postofficehub
{
	public class RemoveRouteMessage:ARoutingMessage
	{
		private const long serialVersionUID = 7156933391558669023L;
		private PostOfficeSpecifier fPostOffice;
		
		/// <summary>
		/// The parameterless constructor leaves the specifier null; readExternal sets it when the
		/// message is read back.
		/// </summary>
		public RemoveRouteMessage()
		{
		}
		
		public RemoveRouteMessage(PostOfficeSpecifier postOffice)
		{
			fPostOffice = postOffice;
		}
		
		virtual public PostOfficeSpecifier getPostOffice()
		{
			return fPostOffice;
		}

	    public override string ToString()
	    {
	        return base.ToString() + "[RemoveRouteMessage: " + fPostOffice + "]";
	    }

	    public override void  writeExternal(ObjectOutputGlue out_Renamed)
	    {
	        base.writeExternal(out_Renamed);

	        out_Renamed.writeObject(fPostOffice);
	    }

	    public override void  readExternal(ObjectInputGlue in_Renamed)
	    {
	        base.readExternal(in_Renamed);

	        fPostOffice = (PostOfficeSpecifier) in_Renamed.readObject();
	    }
	}
}

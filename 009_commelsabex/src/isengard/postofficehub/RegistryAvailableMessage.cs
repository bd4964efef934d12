/*
 * Routing message that carries a single address. writeExternal writes the base fields first and
 * then the address, and readExternal reads them back in that same order, so the two must change
 * together.
 */
using com.melsabex.isengard.postoffice;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.isengard.postofficehub
{
	public class RegistryAvailableMessage:ARoutingMessage
	{
		private const long serialVersionUID = -5706747618573422145L;
		private Address fAddress;
		
		/// <summary>
		/// The parameterless constructor leaves the address null until readExternal fills it in.
		/// </summary>
		public RegistryAvailableMessage()
		{
		}
		
		public RegistryAvailableMessage(Address address)
		{
			fAddress = address;
		}
		
		virtual public Address getAddress()
		{
			return fAddress;
		}

	    public override string ToString()
	    {
	        return base.ToString() + " RegistryAvailableMessage: {" + fAddress + "}";
	    }
	
	    public override void writeExternal(ObjectOutputGlue out_Renamed)
	    {
	        base.writeExternal(out_Renamed);

	        out_Renamed.writeObject(fAddress);
	    }

	    public override void readExternal(ObjectInputGlue in_Renamed)
	    {
	        base.readExternal(in_Renamed);

	        fAddress = (Address) in_Renamed.readObject();
	    }

	}
}

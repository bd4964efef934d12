namespace com.melsabex.isengard.postoffice
{
	/// <summary>Exception used when a message is sent from a mailbox that is associated
	/// with a post office that is not connected to this post office in the hub.
	/// </summary>
	public class InvalidPostOfficeException:System.Exception
	{
		
		/// <summary>used for serialization.</summary>
		private const long serialVersionUID = - 8832665839976394065L;
		
		/// <summary>
		/// Both arguments are ignored, so this exception carries neither the destination nor the
		/// post office, and its message is the default one.
		/// </summary>
		public InvalidPostOfficeException(Address destination, PostOfficeSpecifier name)
		{
		}
	}
}

using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.message;

namespace com.melsabex.isengard.postoffice
{
		
		
	/// <summary> An Address is a unique reference to a mailbox for any post-office within the 
	/// hub.
	/// </summary>
	public sealed class Address : ExternalizableGlue, SerializableGlue
	{
		
		/// <summary>used for serialization. </summary>
		private const long serialVersionUID = - 2721344172890934646L;
		
		/// <summary>Create a string of "*" representing that all groups in a system should be given 
		/// access.
		/// </summary>
		public static readonly System.String[] kAllGroupsHaveAccess = { "*" };
		
		/// <summary> The PostOfficeSpecifier specifying the post-office the mailbox is associated
		/// with.
		/// </summary>
		private PostOfficeSpecifier fPostOffice;
		
		/// <summary>The mailbox number within the associated post-office which is referenced by the 
		/// address.
		/// </summary>
		private System.Int32 fMailboxNumber;
		
		/// <summary>An array of Group Names that access is determined by.
		/// A group access value of "*" indicates that the one with access has access always.
		/// </summary>
		private System.String[] fGroupAccess;
		
		/// <summary>A handler that has invocation control over all services receiving message related 
		/// to services on this address.
		/// </summary>
		[NonSerialized]
		private System.Object fHandler;
		
		/// <summary>Creates an unintialized Address, used externalization purposes. </summary>
		public Address()
		{
		}
		
		/// <summary> Creates a new Address with an invalid post-office specifier and zero as the
		/// mailbox number. this should be only used by the Hub.
		/// </summary>
		public Address(PostOfficeHub hub)
		{
			// The hub's own address pairs the hub name with the fixed post-office name "Hub" and
			// mailbox 0, so it compares equal to any other address built from the same hub name.
			fPostOffice = new PostOfficeSpecifier(hub.getHubName(), "Hub");
			fMailboxNumber = 0;
		}
		
		///<summary> Creates a new address with the specified post-office specifier and mailbox
		/// number.
		/// </summary>
		public Address(PostOfficeSpecifier postOffice, System.Int32 mailboxNumber)
		{
			// No null check is made here; ToString, Equals and GetHashCode all dereference the
			// post office, so it must be set before any of them is called.
			fPostOffice = postOffice;
			fMailboxNumber = mailboxNumber;
		}
		
		/// <summary> Set the group access that determines which groups can receive service
		/// from Messages whose source address contains this address.
		/// </summary>
		public void setGroupAccess(System.String[] groupAccess)
		{
			// The array is stored by reference, so later changes by the caller to its elements
			// change this address's access.
			fGroupAccess = groupAccess;
		}
		
		
		/// <summary> Return the group access that determines which groups can receive service
		/// from Messages whose source address contains this address.
		/// </summary>
		public System.String[] getGroupAccess()
		{
			return fGroupAccess;
		}
		
		/// <summary>Returns the mailbox number of this mailbox. </summary>
		public System.Int32 getMailboxNumber()
		{
			return fMailboxNumber;
		}
		
		/// <summary>Returns the post office associated with this mailbox. </summary>
		public PostOfficeSpecifier getPostOffice()
		{
			return fPostOffice;
		}
		

		public override System.String ToString()
		{
			// Renders as specifier, colon, mailbox number; for a specifier that prints as "A" and
			// mailbox 7 the result is "A:7".
			return fPostOffice.ToString()+":"+fMailboxNumber;
		}

		
		/// <summary>
		/// The field order written here must match the order read in readExternal: post office,
		/// mailbox number, group access.
		/// </summary>
		public void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fPostOffice);
			out_Renamed.writeInt(fMailboxNumber);
			// The invocation handler is never written, so after a round trip it is null and has to
			// be set again.
			out_Renamed.writeObject(fGroupAccess);
		}
		
		public void  readExternal(ObjectInputGlue in_Renamed)
		{
			fPostOffice = (PostOfficeSpecifier) in_Renamed.readObject();
			fMailboxNumber = in_Renamed.readInt();
			fGroupAccess = (System.String[]) in_Renamed.readObject();
		}
		
		/// <summary>
		/// Equality uses only the post office and the mailbox number; group access and the handler
		/// are ignored, so addresses that differ only in those count as equal.
		/// </summary>
		public override System.Boolean Equals(System.Object obj)
		{
			if ((System.Object) this == obj)
			{
				return true;
			}
			if (!(obj is Address))
			{
				return false;
			}
			
			Address a = (Address) obj;
			return (a.fPostOffice.Equals(fPostOffice) && a.fMailboxNumber == fMailboxNumber);
		}
		
		/// <summary>
		/// This hash uses the same two fields as Equals, which keeps equal addresses in the same
		/// hash bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return (fPostOffice.GetHashCode() ^ fMailboxNumber);
		}
		

		public System.Object getInvocationHandler()
		{
			return fHandler;
		}
		
		public void  setInvocationHandler(System.Object invocationHandler)
		{
			fHandler = invocationHandler;
		}
	}
}

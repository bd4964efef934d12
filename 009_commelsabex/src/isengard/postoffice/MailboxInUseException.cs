namespace com.melsabex.isengard.postoffice
{
	/// <summary> An exception marking a mailbox that is already in use.
	/// </summary>
	public class MailboxInUseException:IsengardException
	{
		/// <summary>used for serialization.</summary>
		private const long serialVersionUID = 5700800122378085857L;
		
		/// <summary> Create a new exception with comments.</summary>
		/// <param name="comments">details of the exception
		/// 
		/// </param>
		public MailboxInUseException(System.String comments):base(comments)
		{
		}
		
		/// <summary>Creates an exception with no comments. </summary>
		public MailboxInUseException()
		{
		}
	}
}

namespace com.melsabex.isengard.messageprimitives.stream
{
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.isengard.message;
	using com.melsabex.isengard.postofficehub.link.v1;
	
	/// <summary> This message is the only method call that isn't referring back to
	/// IMessageStreamPublisher.  The IMessageStreamPublisher interface could in the future
	/// be easily extended to support this methodcall, but nothing has appeared
	/// which really merits its existence.  What this method does is to allow a
	/// message publisher to <emph>gently</emph> close its handles to the
	/// outside world of subscribers without generating a message bounce each time.
	/// 
	/// </summary>
	/// <seealso cref="com.melsabex.isengard.message.ControlMessage">
	/// </seealso>
	/// <seealso cref="IMessageStreamPublisher">
	/// </seealso>
	public class StreamCloseMessage : AControlMessage
	{
		/// <summary> This is the serialVersionUID of this class.
		/// It is necessary to further keep this serial version unique.
		/// 
		/// </summary>
		private new const long serialVersionUID = 3993523667761528105L;

        public override string ToString()
        {
            // The text is appended with no separator after the base text.
            return base.ToString() + "StreamCloseMessage";
        }
	}
}

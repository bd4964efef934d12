namespace com.melsabex.isengard.messageprimitives
{
	
	using System;
	using AMessage = com.melsabex.isengard.message.AMessage;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	
	/// <summary> MethodResultMessage is the response to a MethodCallMessage that has
	/// a non-void response.  CompressedMethodResultMessage is used when the
	/// message is needed in a compressed form.  Different from MethodResultMessage
	/// because this needs to be an implementation of writeObject and readObject.
	/// 
	/// There is a null implementation of classes that are inherited.
	/// (You can see this line of code in CompressedMethodResultMessage.class
	/// <CODE>			com.melsabex.wilyassert.Assertion.unimplemented();</CODE>
	/// 
	/// </summary>
	public sealed class CompressedMethodResultMessage:MethodResultMessage
	{
		/// <summary> This is the serialVersionUID of this class.
		/// It is necessary to further keep this serial version unique.
		/// 
		/// </summary>
		private new const long serialVersionUID = 3956825270833352860L;
		
		/// <summary>
		/// The parameterless constructor is kept for deserialization only.
		/// </summary>
		public CompressedMethodResultMessage()
		{
		} // for deserialization only
		
		public CompressedMethodResultMessage(System.Object result):base(result)
		{
		}
		
		public override System.String ToString()
		{
			return "CompressedMethodResultMessage: {" + fResult + "}";
		}
		
		/// <summary>
		/// Writing is not implemented here and goes straight to Assertion.unimplemented, so the
		/// base class write path is not used for this type.
		/// </summary>
		public override void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			com.melsabex.wilyassert.Assertion.unimplemented();
		}
		
		public override void  readExternal(ObjectInputGlue in_Renamed)
		{
			// Reading is likewise routed to Assertion.unimplemented and does not fill fResult.
			com.melsabex.wilyassert.Assertion.unimplemented();
		}
	}
}

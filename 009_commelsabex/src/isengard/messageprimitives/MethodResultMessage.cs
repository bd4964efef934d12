namespace com.melsabex.isengard.messageprimitives
{
	
	using System;
	using com.melsabex.dotnetglue.java.io;
	using AMessage = com.melsabex.isengard.message.AMessage;
	
	/// <summary> MethodResultMessage is the response to a MethodCallMessage that has
	/// an expected non-void response.
	/// 
	/// </summary>
	public class MethodResultMessage : AMessage
	{
		/// <summary> This is the serialVersionUID of this class.
		/// It is necessary to further keep this serial version unique.
		/// 
		/// </summary>
		private new const long serialVersionUID = 3956825270833352860L;
		
		
		/* warning: this field should be accessed only by sub-classes */
		protected internal System.Object fResult;
		
		
		/// <summary>
		/// The parameterless constructor is used for deserialization; readExternal fills fResult
		/// afterwards.
		/// </summary>
		public MethodResultMessage()
		{
		} // for serialization only
		
		public MethodResultMessage(System.Object result)
		{
			fResult = result;
		}
		
		public virtual System.Object getResult()
		{
			return fResult;
		}
		
		public override System.String ToString()
		{
			return "MethodResultMessage: {" + fResult + "}";
		}
		
		public override void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			// Writes the base message, then the result. readExternal reads in the same order.
			writeAMessage(out_Renamed);
			out_Renamed.writeObject(fResult);
		}
		
		public override void  readExternal(ObjectInputGlue in_Renamed)
		{
			readAMessage(in_Renamed);
			// Only hub input streams carry a last message source address. It is cleared before the
			// result object is read.
			if (in_Renamed is com.melsabex.isengard.postofficehub.link.v1.IsengardObjectInputStream)
			{
				((com.melsabex.isengard.postofficehub.link.v1.IsengardObjectInputStream) in_Renamed).setLastMessageSourceAddress(null);
			}
			fResult = in_Renamed.readObject();
		}
	}
}

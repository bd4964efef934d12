/*
 * Extends InstrumentationInfo with the name of a calling class and the name of a calling method.
 * It serializes these two strings after the base fields, in the same order on write and read.
 */
using System;
namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	
	public class ConditionalInstrumentationInfo : InstrumentationInfo, com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue
	{
		
		private String callingClassName;
		private String callingMethodName;
		
		public virtual void setCallingClassName(String callingClassName)
		{
			this.callingClassName = callingClassName;
		}
		
		public virtual String getCallingClassName()
		{
			return callingClassName;
		}
		
		public virtual void setCallingMethodName(String callingMethodName)
		{
			this.callingMethodName = callingMethodName;
		}
		
		public virtual String getCallingMethodName()
		{
			return callingMethodName;
		}
		
		/// <summary>
		/// The base fields must be read first, because writeExternal writes them before the two
		/// names.
		/// </summary>
		public override void  readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
		{
			base.readExternal(in_Renamed);
			callingClassName = (String) in_Renamed.readObject();
			callingMethodName = (String) in_Renamed.readObject();
		}
		
		public override void  writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(callingClassName);
			out_Renamed.writeObject(callingMethodName);
		}
	}
}

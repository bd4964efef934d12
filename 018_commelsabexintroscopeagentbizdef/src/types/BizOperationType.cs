/*
 * Wraps an operation name string; Equals compares its text with any object's ToString, so an
 * instance also equals a plain string with the same name.
 */
using System;

namespace com.melsabex.introscope.agent.bizdef.types
{
	public class BizOperationType : IBizOperationType
	{
		private string fType;
		public BizOperationType(string type)
		{
			fType = type;
		}
		
		public virtual string getType()
		{
			return fType;
		}
		
		public override string ToString()
		{
			return fType;
		}
		
		public override bool Equals(object arg0)
		{
			return fType != null && arg0 != null && this.ToString().Equals(arg0.ToString());
		}

		public override int GetHashCode()
		{
			return fType.GetHashCode();
		}
	}
}

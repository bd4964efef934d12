/*
 * Holds no state; getName and forClass each pass their own name to AssertionGlue.unimplemented and
 * then return null.
 */
using System;

namespace com.melsabex.dotnetglue.java.io
{
	public class ObjectStreamClassGlue
	{
		public ObjectStreamClassGlue()
		{
		}
		
		public string getName()
		{
			AssertionGlue.unimplemented("ObjectStreamClassGlue:getName");
			return null;
		}
		
		public System.Type forClass()
		{
			AssertionGlue.unimplemented("ObjectStreamClassGlue:forClass");
			return null;
		}
	}
}

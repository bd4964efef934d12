/*
 * Holds one key object and one value object, set at construction and read back through getKey and
 * getValue, with no setters.
 */
using System;

namespace com.melsabex.util.adt
{
	
	public class KeyValueWrapper
	{
		private System.Object fKey;
		private System.Object fValue;
		
		public KeyValueWrapper(System.Object key, System.Object value_Renamed)
		{
			fKey = key;
			fValue = value_Renamed;
		}
		
		public virtual System.Object getKey()
		{
			return fKey;
		}
		
		public virtual System.Object getValue()
		{
			return fValue;
		}
	}
}

/*
 * Mutable key/value pair implementing the map-entry interface. Equality accepts any map entry and
 * compares its key and value, treating two nulls as equal.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	
	public class SimpleEntry: MapEntryGlue
	{
		internal object key;
		internal object value_Renamed;
		
		public SimpleEntry(object key, object value_Renamed)
		{
			this.key = key;
			this.value_Renamed = value_Renamed;
		}
		
		public SimpleEntry(MapEntryGlue e)
		{
			key = e.getKey();
			value_Renamed = e.getValue();
		}
		
		public virtual object getKey()
		{
			return key;
		}
		
		public virtual object getValue()
		{
			return value_Renamed;
		}
		
		public virtual object setValue(object value_Renamed)
		{
			object oldValue = this.value_Renamed;
			this.value_Renamed = value_Renamed;
			return oldValue;
		}
		
		
		public override bool Equals(object o)
		{
			if (!(o is MapEntryGlue))
				return false;
			
			MapEntryGlue e = (MapEntryGlue) o;
			return eq(key, e.getKey()) && eq(value_Renamed, e.getValue());
		}
		
		/// <summary>
		/// XOR of the key and value hash codes, with null counting as 0. An entry whose key and
		/// value share a hash code therefore hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			return ((key == null) ? 0:key.GetHashCode()) ^ ((value_Renamed == null) ? 0:value_Renamed.GetHashCode());
		}
		
		public override string ToString()
		{
			return key + "=" + value_Renamed;
		}
		
		// Utility method for Entry.equals and Entry.toString
		private static bool eq(object o1, object o2)
		{
			return (o1 == null?o2 == null:o1.Equals(o2));
		}
	}
}

/*
 * A Hashtable whose Add and indexer setter discard their arguments, so those calls never store
 * entries.
 */
using System.Collections;
namespace com.melsabex.util.adt
{
	internal class EmptyDictionary:Hashtable
	{
		public override object this[object key]
		{
			get
			{
				return base[key];
			}
			set
			{
			}
			
		}
		public override void  Add(object key, object value)
		{
		}
    }
}

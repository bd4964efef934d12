/*
 * Hashtable variants: one ignoring writes, one holding a capped number of keys and evicting the
 * oldest inserted.
 */
using System.Collections;

namespace com.melsabex.util.adt
{
	internal class EmptyDictionary : Hashtable
	{
		public override object this[object key]
		{
			get{ return base[key]; }
			set{}
		}

		public override void Add(object key, object value)
		{
		}
	}

	internal class CappedDictionary : Hashtable
	{
		ArrayList fQueue;
		int fMaximumSize = 0;

		public CappedDictionary(int sz)
		{
			fMaximumSize = sz;
			fQueue = new ArrayList();
		}

		public override bool IsFixedSize {
			get{
				return true;
			}
		}
		
		/// <summary>
		/// Updating an existing key keeps its place in the eviction order.
		/// </summary>
		public override object this[object key]
		{
			set
			{
				if(Contains(key))
					base[key]=value;
				else
					Add(key,value);
			}
		}
		
		public override void Add(object key, object value)
		{
			// With a cap of 2, adding a, b then c evicts a and leaves b and c; a cap of 0 makes
			// fQueue[0] throw on the first add.
			if(Count >= fMaximumSize)
			{
				object removeMe = fQueue[0];
				fQueue.RemoveAt(0); // always remove the first one
				base.Remove(removeMe); // for efficiency, remove without moving to fQueue
			}
			base.Add(key,value);
			fQueue.Add(key);
		}

		public override void Clear()
		{
			base.Clear();
			fQueue.Clear();
		}

		public override void Remove(object key)
		{
			base.Remove(key);
			fQueue.Remove(key);
		}

	}
}

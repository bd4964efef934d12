using System.Collections;
namespace com.melsabex.util.adt
{
	internal partial class CappedDictionary:Hashtable
	{
		public override bool IsFixedSize
		{
			get
			{
				return true;
			}
		}
		public override object this[object key]
		{
			set
			{
				// An existing key is overwritten in place, so its queue position and eviction age
				// stay the same.
				if (Contains(key))
					base[key] = value;
				else
					Add(key, value);
			}
		}
		
		public override void  Add(object key, object value)
		{
			/* The add may put us over the limit, and if so, we need to remove the oldest one from the Dictionary and the queue to make room*/
			
			if (this.Count >= fMaximumSize)
			{
				// The oldest key sits at index 0 of fQueue, and evicting it before the insert
				// keeps Count at or below fMaximumSize.
				object oldKey = fQueue[0];
				fQueue.RemoveAt(0);
				base.Remove(oldKey);
			}
			
			base.Add(key, value);
			fQueue.Add(key);
		}
		
		public override void  Clear()
		{
			base.Clear();
			fQueue.Clear();
		}
		
		public override void  Remove(object key)
		{
			base.Remove(key);
			// Keeps the queue in step with the table, so eviction never picks a key that is
			// already gone.
			fQueue.Remove(key);
		}

    }
}

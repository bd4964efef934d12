namespace com.melsabex.introscope.agent.trace.cas
{
	using com.melsabex.introscope.spec.metric;
	using com.melsabex.util;

/// <summary> Intended for use mainly in AgentMetricIntArrayMap.  Intended to be immutable -- clients should not alter the 
/// contents of the underlying array passed in to the constructor or the results of calling getMetrics() on an 
/// instance.
/// </summary>
	public class AAgentMetricArray
	{
		
		/// <summary>
		/// Holds one reference per slot and never a null, so Equals, GetHashCode and ToString need
		/// no null checks on elements.
		/// </summary>
		private AgentMetric[] fArray;
		
		private int fArrayLength;
		
		
		public AAgentMetricArray(AgentMetric[] array)
		{
			
			// The caller's array is kept, not copied, and its null slots are overwritten in place,
			// so the caller sees kNullAgentMetric where it passed null.
			fArray = array;
			
			fArrayLength = array.Length;
			/* prevent nulls in our internal array */
			for (int a = 0; a < fArrayLength; a++)
			{
				if (fArray[a] == null)
				{
					fArray[a] = AgentMetric.kNullAgentMetric;
				}
			}
		}
		
		public AAgentMetricArray(System.Object[] array)
		{
			
			// This overload copies into a new array, so later changes to the incoming Object[] do
			// not reach this instance; any non-null element that is not an AgentMetric throws
			// InvalidCastException here.
			fArray = new AgentMetric[array.Length];
			
			fArrayLength = array.Length;
			/* copy our incoming array, preventing nulls in the underlying field */
			for (int a = 0; a < fArrayLength; a++)
			{
				if (array[a] == null)
				{
					fArray[a] = AgentMetric.kNullAgentMetric;
				}
				else
				{
					fArray[a] = (AgentMetric) array[a];
				}
			}
		}
		
		public static AAgentMetricArray getInstance(AgentMetric[] array)
		{
			AAgentMetricArray result = new AAgentMetricArray(array);
			return result;
		}
		
		public static AAgentMetricArray getInstance(System.Object[] array)
		{
			AAgentMetricArray result = new AAgentMetricArray(array);
			return result;
		}
		
		/// <summary>
		/// A null argument is stored as kNullAgentMetric, so getInstance(null) equals
		/// getInstance(kNullAgentMetric).
		/// </summary>
		public static AAgentMetricArray getInstance(AgentMetric a)
		{
			AAgentMetricArray result = new AAgentMetricArray(new AgentMetric[]{a});
			return result;
		}
		
		public static AAgentMetricArray getInstance(AgentMetric a, AgentMetric b)
		{
			AAgentMetricArray result = new AAgentMetricArray(new AgentMetric[]{a, b});
			return result;
		}
		
		public static AAgentMetricArray getInstance(AgentMetric a, AgentMetric b, AgentMetric c)
		{
			AAgentMetricArray result = new AAgentMetricArray(new AgentMetric[]{a, b, c});
			return result;
		}
		
		public static AAgentMetricArray getInstance(AgentMetric a, AgentMetric b, AgentMetric c, AgentMetric d)
		{
			AAgentMetricArray result = new AAgentMetricArray(new AgentMetric[]{a, b, c, d});
			return result;
		}
		
		public static AAgentMetricArray getInstance(AgentMetric a, AgentMetric b, AgentMetric c, AgentMetric d, AgentMetric e)
		{
			AAgentMetricArray result = new AAgentMetricArray(new AgentMetric[]{a, b, c, d, e});
			return result;
		}
		
		public static AAgentMetricArray getInstance(AgentMetric a, AgentMetric b, AgentMetric c, AgentMetric d, AgentMetric e, AgentMetric f)
		{
			AAgentMetricArray result = new AAgentMetricArray(new AgentMetric[]{a, b, c, d, e, f});
			return result;
		}
		
		/// <summary>
		/// Two arrays are equal only when they have the same length and are equal element by
		/// element in order; [a, b] and [b, a] are different keys.
		/// </summary>
		public override bool Equals(System.Object b)
		{
			/*
				* we use arrays over most value objects for efficiency -- the goal here is to make
				* this object as efficient as possible for its intended use 
			     * as a hashmap key
				*/
			if (b == null)
				return false;
			if (!(b is AAgentMetricArray))
				return false;
			
			object[] otherArray, otherArray_1;
			System.Object[] tmp = (System.Object[]) ((AAgentMetricArray) b).fArray;
			otherArray_1 = tmp;
			otherArray = otherArray_1;
			if (otherArray.Length != fArrayLength)
				return false;
			for (int i = 0; i < fArrayLength; i++)
			{
				object myMetric = fArray[i];
				object otherMetric = otherArray[i];
				// The null branch cannot be taken, because both constructors replace null with
				// kNullAgentMetric.
				if (!(myMetric == null?otherMetric == null:myMetric.Equals(otherMetric)))
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Returns the internal array itself, so writing into the result changes this key's
		/// equality and hash code while it may sit in a map.
		/// </summary>
		public virtual object[] getMetrics()
		{
			return fArray;
		}
		
		public override int GetHashCode()
		{
			// The hash is seeded with 17 and folds each element in order, matching the order
			// sensitivity of Equals, so equal arrays hash alike.
			int result = 17;
			for (int i = 0; i < fArrayLength; i++)
			{
				result = HashCodeUtils.unsafeAccumulateHashCode(result, fArray[i]);
			}
			return result;
		}
		
		public override System.String ToString()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder(128);
			result.Append("[");
			for (int i = 0; i < fArrayLength; i++)
			{
				result.Append(fArray[i]);
				if (i < fArrayLength - 1)
					result.Append(", ");
			}
			return result.Append("]").ToString();
		}
		
		/// <summary>
		/// Throws on the first slot that holds kNullAgentMetric, which also catches slots that were
		/// null when the instance was built.
		/// </summary>
		public static void assertNoNullMetric(AAgentMetricArray array)
		{
			for (int i = 0; i < array.fArrayLength; i++)
			{
				if (array.fArray[i] == AgentMetric.kNullAgentMetric)
				{
					throw new com.melsabex.wilyassert.AssertionFailureException();
				}
			}
		}
	}
}

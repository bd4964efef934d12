/*
 * A value key made of an ordered object array plus a long business id, which defaults to -1.
 * Factory methods wrap one to six values or a caller's array. Equality and hash compare the array
 * element by element, with null equal only to null, and ignore the business id. getEndKey derives
 * a companion key by putting kEndKey in front, so an end key is one element longer than its start
 * key.
 */
namespace com.melsabex.introscope.agent.trace.hc2
{

	using System.Text;
	using HashCodeUtils = com.melsabex.util.HashCodeUtils;

	public class ABlameComponent : com.melsabex.introscope.agent.trace.cas.IBlameComponent
	{
		/// <summary>
		/// The caller's array is stored as given, with no copy, so changing it afterwards changes
		/// this key's equality and hash.
		/// </summary>
		protected internal object[] fArray;
		/// <summary>
		/// The length is captured at construction, and every loop here uses it instead of
		/// fArray.Length.
		/// </summary>
		protected internal int fArrayLength;
		protected internal long fBizKey;
		/// <summary>
		/// Stands in for null elements while hashing, so a null still folds a value into the hash.
		/// </summary>
		protected internal static readonly NullObject kNullObject = new NullObject();
		protected internal const string kEndKey = "ABt.e";

		/// <summary>
		/// Example: start key [a, b] has length 2, so endArray has length 3, a and b are copied to
		/// indexes 1 and 2, and the result is [kEndKey, a, b] with business id -1.
		/// </summary>
		public static ABlameComponent getEndKey(ABlameComponent startKey)
		{
			object[] startArray = startKey.fArray;
			int len = startKey.fArrayLength;
			object[] endArray = new object[len + 1];
			System.Array.Copy(startArray, 0, endArray, 1, len);
			endArray[0] = kEndKey;
			return new ABlameComponent(endArray);
		}

		public virtual ABlameComponent getEndKey()
		{
			object[] endArray = new object[fArrayLength + 1];
			System.Array.Copy(fArray, 0, endArray, 1, fArrayLength);
			endArray[0] = kEndKey;
			return new ABlameComponent(endArray);
		}

		protected internal ABlameComponent(object[] array, long key)
		{
			fArray = array;
			fArrayLength = array.Length;
			fBizKey = key;
		}

		protected internal ABlameComponent(object[] array) : this(array, -1L)
		{
		}

		public static ABlameComponent getArrayInstance(object[] array, long bizKey)
		{
			ABlameComponent result = new ABlameComponent(array, bizKey);
			return result;
		}

		public static ABlameComponent getArrayInstance(object[] array)
		{
			return getArrayInstance(array, -1);
		}

		public static ABlameComponent getInstance(object a)
		{
			ABlameComponent result = new ABlameComponent(new object[]{a});
			return result;
		}

		public static ABlameComponent getInstance(object a, object b)
		{
			ABlameComponent result = new ABlameComponent(new object[]{a, b});
			return result;
		}

		public static ABlameComponent getInstance(object a, object b, object c)
		{
			ABlameComponent result = new ABlameComponent(new object[]{a, b, c});
			return result;
		}

		public static ABlameComponent getInstance(object a, object b, object c, object d)
		{
			ABlameComponent result = new ABlameComponent(new object[]{a, b, c, d});
			return result;
		}

		public static ABlameComponent getInstance(object a, object b, object c, object d, object e)
		{
			ABlameComponent result = new ABlameComponent(new object[]{a, b, c, d, e});
			return result;
		}

		public static ABlameComponent getInstance(object a, object b, object c, object d, object e, object @f)
		{
			ABlameComponent result = new ABlameComponent(new object[]{a, b, c, d, e, @f});
			return result;
		}

		/// <summary>
		/// Any ABlameComponent, subclasses included, is equal when it has the same length and
		/// pairwise equal elements; fBizKey is not compared.
		/// </summary>
		public override bool Equals(object b)
		{
			if (b == null)
			{
				return false;
			}

			if (!(b is ABlameComponent))
			{
				return false;
			}

			object[] thatArray = ((ABlameComponent) b).fArray;
			if (thatArray.Length != fArrayLength)
			{
				return false;
			}

			for (int i = 0; i < fArrayLength; i++)
			{
				object thisObject = fArray[i];
				object thatObject = thatArray[i];
				if (!(thisObject == null ? thatObject == null : thisObject.Equals(thatObject)))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Folds the elements in array order into a seed of 17; like Equals, it ignores fBizKey, so
		/// equal keys always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 17;
			for (int i = 0; i < fArrayLength; i++)
			{
				object obj = fArray[i];
				if (obj == null)
				{
					obj = kNullObject;
				}
				result = HashCodeUtils.unsafeAccumulateHashCode(result, obj);
			}
			return result;
		}

		/// <summary>
		/// Produces "[a, b]" with ", " between elements; a null element adds no text between its
		/// separators.
		/// </summary>
		public override string ToString()
		{
			StringBuilder buf = new StringBuilder(128);
			buf.Append("[");
			for (int i = 0; i < fArrayLength; i++)
			{
				buf.Append(fArray[i]);
				if (i < fArrayLength - 1)
				{
					buf.Append(", ");
				}
			}
			return buf.Append("]").ToString();
		}

		protected internal class NullObject
		{
		}

		/// <summary>
		/// This is -1 for every key built without an explicit business id, including end keys.
		/// </summary>
		public virtual long getBizId()
		{
			return fBizKey;
		}
	}

}

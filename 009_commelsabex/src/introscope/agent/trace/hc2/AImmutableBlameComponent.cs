/*
 * A blame key whose equality is identity: two instances are equal only when they are the same
 * object. The hash is computed once at construction with the base element-wise algorithm. Its
 * factory methods build one- and two-value keys, array keys, and an end key with kEndKey in front.
 */
namespace com.melsabex.introscope.agent.trace.hc2
{

	using System.Text;

	public class AImmutableBlameComponent : ABlameComponent
	{
		internal int hashcode;

		protected internal AImmutableBlameComponent(object[] array) : base(array)
		{
			// The hash is fixed here, so later changes to the uncopied array leave it unchanged.
			hashcode = base.GetHashCode();
		}

		public static ABlameComponent getImmutableInstance(object object_Renamed)
		{
			AImmutableBlameComponent result = new AImmutableBlameComponent(new object[]{object_Renamed});
			return result;
		}

		public static ABlameComponent getImmutableInstance(object objecta, object objectb)
		{
			AImmutableBlameComponent result = new AImmutableBlameComponent(new object[]{objecta, objectb});
			return result;
		}

		public static ABlameComponent getImmutableArrayInstance(object[] object_Renamed)
		{
			AImmutableBlameComponent result = new AImmutableBlameComponent(object_Renamed);
			return result;
		}

		public virtual ABlameComponent getImmutableEndKey()
		{
			object[] endArray = new object[fArrayLength + 1];
			System.Array.Copy(fArray, 0, endArray, 1, fArrayLength);
			endArray[0] = kEndKey;
			return new AImmutableBlameComponent(endArray);
		}

		public override bool Equals(object b)
		{
			// Reference equality only: two instances over equal arrays are not equal, and neither
			// equals a plain ABlameComponent with the same contents.
			return b == (object) this;
		}

		public override int GetHashCode()
		{
			// overriding to ensure its consistent. 
			return hashcode;
		}

		public override string ToString()
		{
			// The "immutable[" prefix tells these keys apart from the base "[...]" form in log
			// output.
			StringBuilder buf = new StringBuilder(128);
			buf.Append("immutable[");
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
	}

}

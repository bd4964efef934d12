namespace com.melsabex.rave.utils
{

	using FloatGlue = com.melsabex.dotnetglue.java.lang.FloatGlue;
	using DoubleGlue = com.melsabex.dotnetglue.java.lang.DoubleGlue;
	
	/// <summary>
	/// Utility class to help provide hashcodes.
	/// </summary>
	public sealed class HashCodeUtils
	{
		private HashCodeUtils()
		{
			// utility class
		}
		
		/// <returns> hashcode for boolean
		/// </returns>
		public static int hashBoolean(bool b)
		{
			// true maps to 0 and false maps to 1.
			return b ? 0 : 1;
		}
		
		/// <returns> hashcode for byte
		/// </returns>
		public static int hashByte(sbyte input)
		{
			return input;
		}
		
		/// <returns> hashcode for char
		/// </returns>
		public static int hashChar(char input)
		{
			return input;
		}
		
		/// <returns> hashcode for short
		/// </returns>
		public static int hashShort(short input)
		{
			return input;
		}
		
		/// <returns> hashcode for int
		/// </returns>
		public static int hashInt(int input)
		{
			return input;
		}
		
		/// <returns> hashcode for long
		/// </returns>
		public static int hashLong(long input)
		{
			// Folds the high 32 bits onto the low 32 with an unsigned shift before truncating. For
			// example, 0x0000000100000002 gives 1 ^ 2 = 3.
			return (int) (input ^ (SupportClass.URShift(input, 32)));
		}
		
		/// <returns> hashcode for float
		/// </returns>
		public static int hashFloat(float f)
		{
			// Uses the float's bit pattern, so values that compare equal but differ in bits, such
			// as 0.0 and -0.0, hash differently.
			return FloatGlue.floatToIntBits(f);
		}
		
		/// <returns> hashcode for double
		/// </returns>
		public static int hashDouble(double d)
		{
			// Same bit-pattern approach as hashFloat, folded to 32 bits by hashLong.
			return hashLong(DoubleGlue.doubleToLongBits(d));
		}
		
		/// <returns> hashcode for Object
		/// </returns>
		public static int hashObject(object o)
		{
			// null contributes 0.
			return (o == null)?0:o.GetHashCode();
		}

		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="newComponent"> additional component to hash code, typically the return
		/// value from one of the hash* methods
		/// 
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, int newComponent)
		{
			// The multiplier 37 makes the result depend on order. Starting from 17, adding 1 then
			// 2 gives (17*37+1)*37+2 = 23312, while adding 2 then 1 gives 23348. Overflow wraps
			// around in an unchecked context.
			return 37 * hashSoFar + newComponent;
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="o"> object whose class to use to help compute hash
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, object o)
		{
			return 37 * hashSoFar + hashObject(o);
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="b"> boolean to add to hash code
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, bool b)
		{
			return 37 * hashSoFar + hashBoolean(b);
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="b"> byte with which to compute hash code and add
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, sbyte b)
		{
			return 37 * hashSoFar + hashByte(b);
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="s"> short with which to compute hash code and add
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, short s)
		{
			return 37 * hashSoFar + hashShort(s);
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="c"> char with which to compute hash code and add
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, char c)
		{
			return 37 * hashSoFar + hashChar(c);
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="l"> long with which to compute hash code and add
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, long l)
		{
			return 37 * hashSoFar + hashLong(l);
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="f"> float with which to compute hash code and add
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, float f)
		{
			return 37 * hashSoFar + hashFloat(f);
		}
		
		/// <param name="hashSoFar"> prior hash code calculated
		/// </param>
		/// <param name="d"> double with which to compute hash code and add
		/// </param>
		/// <returns> revised hashcode for overall object
		/// </returns>
		public static int accumulateHashCode(int hashSoFar, double d)
		{
			return 37 * hashSoFar + hashDouble(d);
		}
	}
}

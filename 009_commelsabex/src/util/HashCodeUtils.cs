/*
 * Static helpers that turn primitives and objects into int hashes and fold them into a running
 * hash. A hashCode method seeds a value and calls accumulateHashCode once per field. Fields must
 * go in a fixed order, because each step multiplies the previous result by 37 before adding.
 * appendHashCode scales by a factor built from 31 and the appended length.
 */
namespace com.melsabex.util
{
    using SupportClass = com.melsabex.dotnetglue.java.io.SupportClass;

    // Used for building hashCode methods.
    public sealed class HashCodeUtils
    {
        /// <summary>
        /// Base that appendHashCode passes to MelsabexMath.overflowExp along with the appended
        /// length.
        /// </summary>
        public const int STRING_HASHCODE_PRIME = 31;

        private HashCodeUtils()
        {
        }

        public static int hashBoolean(bool b)
        {
            return (b) ? 0 : 1;
        }
        public static int hashByte(sbyte input)
        {
            return input;
        }
        public static int hashChar(char input)
        {
            return input;
        }
        public static int hashShort(short input)
        {
            return input;
        }
        public static int hashInt(int input)
        {
            return input;
        }
        public static int hashLong(long input)
        {
            // Folds the high 32 bits into the low 32 with an unsigned shift and XOR, then
            // truncates; for 0x0000000100000002 the result is 2 ^ 1 = 3.
            return (int)(input ^ SupportClass.URShift(input, 32));
        }
        public static int hashFloat(float f)
        {
            return com.melsabex.dotnetglue.java.lang.FloatGlue.floatToIntBits(f);
        }
        public static int hashDouble(double d)
        {
            // The double's 64-bit pattern goes through the same high/low fold as hashLong.
            return hashLong(com.melsabex.dotnetglue.java.lang.DoubleGlue.doubleToLongBits(d));
        }
        public static int hashObject(object o)
        {
            // Null hashes to 0, so null fields can still be accumulated.
            return (o != null) ? o.GetHashCode() : 0;
        }
        public static int unsafeHashObject(object o)
        {
            // No null check here: a null argument throws NullReferenceException.
            return o.GetHashCode();
        }

        public static int accumulateHashCode(int hashSoFar, int newComponent)
        {
            // Arithmetic is unchecked by default, so large hashes wrap instead of throwing;
            // hashSoFar 1 and component 5 give 42. Int fields use this overload directly.
            return 37 * hashSoFar + newComponent;
        }
        public static int accumulateHashCode(int hashSoFar, object o)
        {
            return 37 * hashSoFar + hashObject(o);
        }
        public static int unsafeAccumulateHashCode(int hashSoFar, object o)
        {
            return 37 * hashSoFar + unsafeHashObject(o);
        }
        public static int accumulateHashCode(int hashSoFar, bool b)
        {
            return 37 * hashSoFar + hashBoolean(b);
        }
        public static int accumulateHashCode(int hashSoFar, sbyte b)
        {
            return 37 * hashSoFar + hashByte(b);
        }
        public static int accumulateHashCode(int hashSoFar, short s)
        {
            return 37 * hashSoFar + hashShort(s);
        }
        public static int accumulateHashCode(int hashSoFar, char c)
        {
            return 37 * hashSoFar + hashChar(c);
        }
        public static int accumulateHashCode(int hashSoFar, long l)
        {
            return 37 * hashSoFar + hashLong(l);
        }
        public static int accumulateHashCode(int hashSoFar, float f)
        {
            return 37 * hashSoFar + hashFloat(f);
        }
        public static int accumulateHashCode(int hashSoFar, double d)
        {
            return 37 * hashSoFar + hashDouble(d);
        }
        public static int appendHashCode(int currentHash, string appendee)
        {
            // Scales currentHash by overflowExp(31, appendee.Length) and adds the string's own
            // hash; a null appendee throws NullReferenceException.
            return MelsabexMath.overflowExp(STRING_HASHCODE_PRIME, appendee.Length) * currentHash
                   + appendee.GetHashCode();
        }
        public static int appendHashCode(int currentHash, int appendeeHashCode, int appendeeLength)
        {
            // Same combination, with the caller supplying the appended part's hash and length, so
            // no string is needed.
            return
                MelsabexMath.overflowExp(STRING_HASHCODE_PRIME,
                                     appendeeLength) * currentHash + (appendeeHashCode);
        }
    }
}

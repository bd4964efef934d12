/*
 * Wraps one immutable double as a NumberGlue. Casts give the narrower types. Equality, hashing and
 * the static compare order values by their 64-bit patterns rather than by ==. The implicit
 * operator lets a plain double stand wherever a DoubleGlue is expected.
 */
using System;

namespace com.melsabex.dotnetglue.java.lang
{
    public class DoubleGlue : NumberGlue, IComparable
    {
        private readonly double fValue;

        public DoubleGlue(double x)
        {
            fValue = x;
        }

        public override sbyte byteValue()
        {
            // Casts truncate toward zero, so 2.7 gives 2 and -2.7 gives -2.
            return (sbyte)fValue;
        }

        public override double doubleValue()
        {
            return fValue;
        }

        public override float floatValue()
        {
            return ((float)fValue);
        }

        public override int intValue()
        {
            return ((int)fValue);
        }

        public override long longValue()
        {
            return ((long)fValue);
        }

        public override short shortValue()
        {
            return ((short)fValue);
        }

        public static double parseDouble(string stringToParse)
        {
            // Null input fails here with FormatException, so callers see the same exception type
            // as for malformed text.
            javaCompatibleParseValidityCheck(stringToParse);
            return Double.Parse(stringToParse);
        }

        public static DoubleGlue valueOf(string stringToParse)
        {
            return new DoubleGlue(parseDouble(stringToParse));
        }

        public static long doubleToLongBits(double d)
        {
            return BitConverter.DoubleToInt64Bits(d);
        }

        public static double longBitsToDouble(long l)
        {
            return BitConverter.Int64BitsToDouble(l);
        }

        public override object generateDotNetAutoBoxedObject()
        {
            return fValue;
        }

        public override string ToString()
        {
            return fValue.ToString();
        }

        public override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }
            if (o is DoubleGlue)
            {
                // Comparing bits rather than values makes a NaN equal to an identically encoded
                // NaN and keeps 0.0 and -0.0 apart, since they differ in the sign bit.
                return doubleToLongBits(fValue) == doubleToLongBits(((DoubleGlue)o).fValue);
            }
            return false;
        }

        public override int GetHashCode()
        {
            long bits = doubleToLongBits(fValue);
            // Folds the high 32 bits into the low 32 before truncating; for 1.0 the bits are
            // 0x3FF0000000000000, so the hash is 0x3FF00000.
            return (int)(bits ^ (bits >> 32));
        }

        public int CompareTo(object o)
        {
            // o must be a non-null DoubleGlue; otherwise the as-cast yields null and reading
            // arg.fValue throws NullReferenceException.
            DoubleGlue arg = o as DoubleGlue;
            return compare(fValue, arg.fValue);
        }

        public static int compare(double d1, double d2)
        {
            if (d1 < d2)
            {
                return -1;
            }
            if (d1 > d2)
            {
                return 1;
            }

            // Only equal values, NaNs and signed zeros reach here. Every NaN maps to one bit
            // pattern, so two NaNs compare as 0. The bits of -0.0 are a negative long, so -0.0
            // sorts before 0.0.
            long thisBits = Double.IsNaN(d1) ? 0x7ff8000000000000L : doubleToLongBits(d1);
            long anotherBits = Double.IsNaN(d2) ? 0x7ff8000000000000L : doubleToLongBits(d2);

            if (thisBits != anotherBits)
            {
                return thisBits < anotherBits ? -1 : 1;
            }

            return 0;
        }

        public static implicit operator DoubleGlue(double d)
        {
            return new DoubleGlue(d);
        }
    }
}

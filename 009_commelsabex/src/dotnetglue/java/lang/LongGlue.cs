/*
 * Wraps one immutable long as a NumberGlue in the same shape as IntegerGlue, with 64-bit parsing
 * and a hash that folds both halves of the value.
 */
using System;

namespace com.melsabex.dotnetglue.java.lang
{
    public class LongGlue : NumberGlue, IComparable
    {
        private readonly long fValue;

        public LongGlue(long x)
        {
            fValue = x;
        }

        public LongGlue(string s)
        {
            fValue = parseLong(s);
        }

        public override sbyte byteValue()
        {
            return (sbyte)fValue;
        }

        public override double doubleValue()
        {
            return ((double)fValue);
        }

        public override float floatValue()
        {
            return ((float)fValue);
        }

        public override int intValue()
        {
            return (int)fValue;
        }

        public override long longValue()
        {
            return fValue;
        }

        public override short shortValue()
        {
            return ((short)fValue);
        }

        public static long parseLong(string stringToParse)
        {
            javaCompatibleParseValidityCheck(stringToParse);
            // Int64.Parse uses the current culture. Null is rejected first with FormatException,
            // and out-of-range text throws OverflowException.
            return Int64.Parse(stringToParse);
        }

        public static long parseLong(string stringToParse, int radix)
        {
            javaCompatibleParseValidityCheck(stringToParse);
            // Convert.ToInt64 accepts only radix 2, 8, 10 or 16, and 16 hex digits are read as a
            // two's-complement pattern, so "FFFFFFFFFFFFFFFF" gives -1.
            return Convert.ToInt64(stringToParse, radix);
        }

        public static LongGlue valueOf(string stringToParse)
        {
            return new LongGlue(parseLong(stringToParse));
        }

        public static LongGlue valueOf(string stringToParse, int radix)
        {
            return new LongGlue(parseLong(stringToParse, radix));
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
            if (o is LongGlue)
            {
                return fValue == ((LongGlue)o).fValue;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // XORs the high 32 bits into the low 32 before truncating. 4294967296 (1L << 32)
            // hashes to 1, and -1 hashes to 0 because the arithmetic shift keeps the sign.
            return (int)(fValue ^ (fValue >> 32));
        }

        public int CompareTo(object o)
        {
            // o must be a non-null LongGlue. Comparing with < and == avoids the overflow that
            // subtracting two longs could cause.
            LongGlue arg = o as LongGlue;
            if (fValue < arg.fValue)
                return -1;
            if (fValue == arg.fValue)
                return 0;
            return 1;
        }
    }
}

/*
 * Wraps one immutable short as a NumberGlue, following the IntegerGlue pattern with 16-bit parsing
 * and a CompareTo that returns a difference rather than a sign.
 */
using System;

namespace com.melsabex.dotnetglue.java.lang
{
    public class ShortGlue : NumberGlue, IComparable
    {
        private readonly short fValue;

        public ShortGlue(short x)
        {
            fValue = x;
        }

        public ShortGlue(string s)
        {
            fValue = parseShort(s);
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
            return ((int)fValue);
        }

        public override long longValue()
        {
            return ((long)fValue);
        }

        public override short shortValue()
        {
            return fValue;
        }

        public static String toString(short x)
        {
            return x.ToString();
        }

        public static short parseShort(string stringToParse)
        {
            javaCompatibleParseValidityCheck(stringToParse);
            // Int16.Parse throws OverflowException for values outside -32768 to 32767, such as
            // "40000".
            return Int16.Parse(stringToParse);
        }

        public static short parseShort(string stringToParse, int radix)
        {
            javaCompatibleParseValidityCheck(stringToParse);
            // Convert.ToInt16 takes only radix 2, 8, 10 or 16 and reads four hex digits as a
            // 16-bit pattern, so "FFFF" gives -1.
            return Convert.ToInt16(stringToParse, radix);
        }

        public static ShortGlue valueOf(string stringToParse)
        {
            return new ShortGlue(parseShort(stringToParse));
        }

        public static ShortGlue valueOf(string stringToParse, int radix)
        {
            return new ShortGlue(parseShort(stringToParse, radix));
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
            if (o is ShortGlue)
            {
                return fValue == ((ShortGlue)o).fValue;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The short widens to an int, so the value is its own hash.
            return fValue;
        }

        public int CompareTo(object o)
        {
            ShortGlue arg = o as ShortGlue;
            // Both shorts widen to int before subtracting, so the result cannot overflow: 5
            // against 2 gives 3, and -32768 against 32767 gives -65535. o must be a non-null
            // ShortGlue.
            return this.fValue - arg.fValue;
        }
    }
}

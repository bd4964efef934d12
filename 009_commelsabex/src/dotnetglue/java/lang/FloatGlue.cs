/*
 * Wraps one immutable float as a NumberGlue in the same way as DoubleGlue, but on 32-bit patterns.
 * floatToIntBits and intBitsToFloat get those patterns by passing bytes through BitConverter.
 */
using System;

namespace com.melsabex.dotnetglue.java.lang
{
    public class FloatGlue : NumberGlue, IComparable
    {
        private readonly float fValue;

        public FloatGlue(float x)
        {
            fValue = x;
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
            return fValue;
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

        public static float parseFloat(string stringToParse)
        {
            javaCompatibleParseValidityCheck(stringToParse);
            return Single.Parse(stringToParse);
        }

        public static FloatGlue valueOf(string stringToParse)
        {
            return new FloatGlue(parseFloat(stringToParse));
        }

        public static int floatToIntBits(float f)
        {
            byte[] farray = BitConverter.GetBytes(f);
            // GetBytes and ToInt32 use the same machine byte order, so the float's raw IEEE bits
            // come back unchanged as an int.
            return BitConverter.ToInt32(farray, 0);
        }

        public static float intBitsToFloat(int i)
        {
            byte[] farray = BitConverter.GetBytes(i);
            return BitConverter.ToSingle(farray, 0);
        }

        public override object generateDotNetAutoBoxedObject()
        {
            return fValue;
        }

        public override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }
            if (o is FloatGlue)
            {
                // Bitwise comparison keeps 0.0f and -0.0f unequal and lets a NaN equal a NaN with
                // the same encoding.
                return floatToIntBits(fValue) == floatToIntBits(((FloatGlue)o).fValue);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return floatToIntBits(fValue);
        }

        public int CompareTo(object o)
        {
            FloatGlue arg = o as FloatGlue;
            // o must be a non-null FloatGlue; any other argument leaves arg null, and the field
            // read throws NullReferenceException.
            return compare(fValue, arg.fValue);
        }

        public static int compare(float f1, float f2)
        {
            if (f1 < f2)
            {
                return -1;
            }
            if (f1 > f2)
            {
                return 1;
            }

            bool f1IsNaN = Single.IsNaN(f1);
            bool f2IsNaN = Single.IsNaN(f2);
            // When exactly one side is NaN, the NaN is ordered last, so compare(NaN, 5f) returns
            // 1.
            if (f1IsNaN != f2IsNaN)
            {
                return f1IsNaN ? 1 : -1;
            }

            // The remaining cases are equal values, two NaNs or zeros of opposite sign. -0.0f has
            // a negative bit pattern, so compare(-0.0f, 0.0f) returns -1.
            int thisBits = floatToIntBits(f1);
            int anotherBits = floatToIntBits(f2);

            if (thisBits != anotherBits)
            {
                return thisBits < anotherBits ? -1 : 1;
            }

            return 0;
        }
    }
}

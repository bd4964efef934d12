/*
 * Wraps one immutable int as a NumberGlue, with parsing, boxing and ordering helpers. The
 * getInteger overloads look a name up through SystemGlue.getProperty and parse the value through
 * the string constructor. When the property is absent, empty or unparsable they fall back, and
 * they differ only in the fallback: a wrapped int, null, or the given IntegerGlue.
 */
using System;

namespace com.melsabex.dotnetglue.java.lang
{
    public class IntegerGlue : NumberGlue, IComparable
    {
        private readonly int fValue;

        public IntegerGlue(int x)
        {
            fValue = x;
        }

        public IntegerGlue(string s)
        {
            fValue = parseInt(s);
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
            return fValue;
        }

        public override long longValue()
        {
            return ((long)fValue);
        }

        public override short shortValue()
        {
            return ((short)fValue);
        }

        public static string toString(int x)
        {
            return x.ToString();
        }

        public static string toString(int x, int radix)
        {
            AssertionGlue.unimplemented("toString with radix");
            return null;
        }

        public static int parseInt(string stringToParse)
        {
            javaCompatibleParseValidityCheck(stringToParse);
            // Int32.Parse uses the current culture and accepts surrounding whitespace and a
            // leading sign, so " -12 " gives -12; text outside the int range throws
            // OverflowException.
            return Int32.Parse(stringToParse);
        }

        public static int parseInt(string stringToParse, int radix)
        {
            javaCompatibleParseValidityCheck(stringToParse);
            // Convert.ToInt32 accepts only radix 2, 8, 10 or 16 and reads hex digits as a 32-bit
            // pattern, so "FFFFFFFF" in radix 16 gives -1.
            return Convert.ToInt32(stringToParse, radix);
        }

        public static IntegerGlue valueOf(string stringToParse)
        {
            return new IntegerGlue(parseInt(stringToParse));
        }

        public static IntegerGlue valueOf(string stringToParse, int radix)
        {
            return new IntegerGlue(parseInt(stringToParse, radix));
        }

        public static IntegerGlue getInteger(string stringToParse, int defaultValue)
        {
            String result = SystemGlue.getProperty(stringToParse);
            IntegerGlue integerResult = null;
            try
            {
                // An absent or empty property skips parsing and leaves integerResult null, so the
                // default below applies.
                if ((result != null) && (result.Length > 0))
                {
                    // A FormatException or OverflowException from parsing is swallowed by the
                    // empty catch and leaves integerResult null, so a value of "abc" yields the
                    // default.
                    integerResult = new IntegerGlue(result);
                }
            }
            catch (Exception)
            {
            }

            if (integerResult == null)
            {
                integerResult = new IntegerGlue(defaultValue);
            }

            return integerResult;
        }

        public static IntegerGlue getInteger(string stringToParse)
        {
            String result = SystemGlue.getProperty(stringToParse);
            IntegerGlue integerResult = null;
            try
            {
                if ((result != null) && (result.Length > 0))
                {
                    integerResult = new IntegerGlue(result);
                }
            }
            catch (Exception)
            {
            }

            // Unlike the other overloads, an absent or unparsable property returns null here.
            return integerResult;
        }

        public static IntegerGlue getInteger(string stringToParse, IntegerGlue defaultValue)
        {
            String result = SystemGlue.getProperty(stringToParse);
            IntegerGlue integerResult = null;
            try
            {
                if ((result != null) && (result.Length > 0))
                {
                    integerResult = new IntegerGlue(result);
                }
            }
            catch (Exception)
            {
            }

            if (integerResult == null)
            {
                // Returns defaultValue as given, which may itself be null.
                return defaultValue;
            }

            return integerResult;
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
            if (o is IntegerGlue)
            {
                // Equal only to another IntegerGlue; a boxed int or a LongGlue holding the same
                // number is never equal.
                return fValue == ((IntegerGlue)o).fValue;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The value is its own hash, which matches Equals comparing values.
            return fValue;
        }

        public int CompareTo(object o)
        {
            // o must be a non-null IntegerGlue, or reading arg.fValue throws
            // NullReferenceException; the result is always -1, 0 or 1.
            IntegerGlue arg = o as IntegerGlue;
            if (fValue < arg.fValue)
                return -1;
            if (fValue == arg.fValue)
                return 0;
            return 1;
        }
    }
}

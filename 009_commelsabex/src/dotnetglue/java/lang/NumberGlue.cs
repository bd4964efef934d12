/*
 * Abstract base for the numeric wrappers. Each subclass supplies the six conversions and its boxed
 * .NET value, and calls javaCompatibleParseValidityCheck before parsing.
 */
using System;

namespace com.melsabex.dotnetglue.java.lang
{
    public abstract class NumberGlue : IBoxable
    {
        public abstract sbyte byteValue();
        public abstract double doubleValue();
        public abstract float floatValue();
        public abstract int intValue();
        public abstract long longValue();
        public abstract short shortValue();
        public abstract object generateDotNetAutoBoxedObject();

        protected NumberGlue()
        {
        }

        protected static void javaCompatibleParseValidityCheck(string stringToParse)
        {
            if (stringToParse == null)
            {
                // Turns null into FormatException, the type .NET parsers throw for bad text; empty
                // strings pass on to the parser.
                throw new FormatException("null");
            }
        }
    }
}

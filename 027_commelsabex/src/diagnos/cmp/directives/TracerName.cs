/*
 * A value type for tracer names that can only be created through getTracerName, which validates
 * the name as a core Java identifier. Equality and hashing go by the name string.
 */
namespace com.melsabex.diagnos.cmp.directives
{
    using System;
    using com.melsabex.diagnos.cmp.directives.parser;
    using com.melsabex.util.classfile;
    using com.melsabex.util.classfile.java;

    public sealed class TracerName
    {
        private System.String fName;

        private TracerName(System.String name)
        {
            fName = name;
        }

        public System.String getName()
        {
            return fName;
        }

        public override System.String ToString()
        {
            return getName();
        }

        public override bool Equals(System.Object obj)
        {
            return (obj is TracerName) && getName().Equals(((TracerName)obj).getName());
        }

        public override int GetHashCode()
        {
            return getName().GetHashCode();
        }

        public static TracerName getTracerName(System.String name)
        {

            // An invalid name surfaces as DGInvalidTracerNameException, carrying the identifier
            // reported by the validator, instead of as InvalidIdentifierException.
            try
            {
                ClassFileValidationUtilities.validateCoreJavaIdentifier(name);
            }
            catch (InvalidIdentifierException aex)
            {
                throw new DGInvalidTracerNameException(aex.getIdentifier());
            }

            return new TracerName(name);
        }
    }
}

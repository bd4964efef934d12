/*
 * Builds a ClassDef from a name whose nesting is joined by '+', recursing on the part before the
 * last '+'. For example, "A+B+C" gives C nested in B, which is nested in A. A '+' at position 0 is
 * not split.
 */
using System;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
    class ClassDefFactory
    {
        public static ClassDef makeClassDef(ResolutionScope scope, string nsName, string name)
        {
            ClassDef result = null;
            int iDollar = name.LastIndexOf('+');
            if (iDollar > 0)
            {
                String outerClass = name.Substring(0, iDollar);
                String innerClass = name.Substring(iDollar + 1);
                ClassDef outer = makeClassDef(scope, nsName, outerClass);
                result = new NestedClassDef(scope, outer, nsName, innerClass);
            }
            else
            {
                result = new ClassDef(scope, nsName, name);
            }
            return result;
        }
    }
}

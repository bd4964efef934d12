/*
 * Builds a ClassDef from a name whose '+' separators mark nesting, recursing on the outer part, so
 * "A+B+C" yields C nested in B nested in A, with each level newly created.
 */
using System;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal class ClassDefFactory
	{
        public static ClassDef makeClassDef(ResolutionScope scope, String nsName, String name)
		{
			ClassDef retVal = null;

			int pos = name.LastIndexOf('+');
			if (pos > 0)
			{
				String outerClassName = name.Substring(0, pos);
				String innerClassName = name.Substring(pos + 1);
				ClassDef outer = makeClassDef(scope, nsName, outerClassName);
				retVal = new NestedClassDef( scope, outer, nsName, innerClassName );
			}
			else
			{
				retVal = new ClassDef( scope, nsName, name );
			}
			return retVal;
			
		}
	}
}

/*
 * Holds one process-wide NullCompoundClassMatcher, created by the static constructor and returned
 * to every caller, so clear empties it for all of them.
 */
using com.melsabex.util.classfile;
using System.Collections.Concurrent;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	public class NullTracerGroup
	{

		public const string kFlagName = "NULLTracerGroup";
		private static NullCompoundClassMatcher fClassMatcher;

		static NullTracerGroup()
		{
			fClassMatcher = new NullCompoundClassMatcher();
		}

		public static void clear()
		{
			fClassMatcher.clear();
		}

		public virtual string getFlagName()
		{
			return kFlagName;
		}

		public static NullCompoundClassMatcher getClassMatcher()
		{
			return fClassMatcher;
		}

	}
}

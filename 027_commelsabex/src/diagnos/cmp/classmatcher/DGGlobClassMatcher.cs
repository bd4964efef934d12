/*
 * Matches classes whose container, package and name string fits a glob pattern, recording skip
 * cause 2048 on a match; modeled classes are judged by name. Equality and hashing use the glob's
 * pattern.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using System;
	using com.melsabex.diagnos.cmp.log;

	using com.melsabex.util;
	using com.melsabex.util.classfile;
	
	
	public class DGGlobClassMatcher : AImmutableClassMatcher
	{

        public DGGlobClassMatcher(String classPattern)
		{
            fGlob = new Glob(classPattern.Replace('.', '/').Trim());
		}

        public DGGlobClassMatcher(String classPattern, IClassSchemaPolicy classSchemaPolicy)
		{
            // The schema policy alone decides the pattern form here; no dot replacement or
            // trimming is applied.
            fGlob = new Glob(classSchemaPolicy.getPatternMatchingFriendlyName(classPattern));
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			return IClassMatcher_matches(cls.getClassName());
		}
		
		public override bool IClassMatcher_supportsNameMatching()
		{
			return true;
		}
		
		public override bool IClassMatcher_matches(IClassName className)
		{
			//matches either the fully-qualified name of this class and package or its container name:
            bool result = matches(className.getContainerAndPackageAndNameString());
			if (result)
			{
				CompilerLogDetails details = CompilerLogDetailsSession.getCurrent();
				details.setSkipCause(2048);
			}
			return result;
		}
		
        public override string ToString()
		{
			return fGlob.ToString();
		}
		
        private bool matches(System.String name) {
            return fGlob.matches(name);
        }
		
		/// <summary>
		/// Console check of one pattern against one name given as the first and second arguments;
		/// with fewer than two arguments the array access throws. The name is tested as given, with
		/// no dot conversion, although the pattern is converted.
		/// </summary>
		[STAThread]
		public static void  Main(System.String[] args)
		{
			System.String pattern = args[0];
			System.String classname = args[1];
			
			DGGlobClassMatcher clmatcher = new DGGlobClassMatcher(pattern);
			
			System.Console.Out.WriteLine(clmatcher.matches(classname)?"matches":"does not match");
		}
		
		public override int GetHashCode()
		{
			int hashCode = 17;
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fGlob.getPattern());
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj is DGGlobClassMatcher)
			{
				DGGlobClassMatcher matcher = (DGGlobClassMatcher) obj;
				return fGlob.getPattern().Equals(matcher.fGlob.getPattern());
			}
			return false;
		}

        public override String[] getMatcherKeys()
        {
            return IClassMatcher_Fields.kAllKeys;
        }
		
		private Glob fGlob;
	}
}

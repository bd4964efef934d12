/*
 * Matches class names against a glob pattern, using the container, package and name string of the
 * class. The pattern is either the raw text with dots turned into slashes, or text rewritten by a
 * class-schema policy. A match records the glob skip cause in the current compiler log details.
 * Equality and hashing use the compiled pattern, and a small entry point lets the pattern be tried
 * from the command line.
 */
using System;

using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.diagnos.cmp.log;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGGlobClassMatcher : AImmutableClassMatcher {
		public DGGlobClassMatcher( String classPattern )
			: base() {
			fGlob = new Glob(classPattern.Replace('.', '/').Trim() );
		}

		public DGGlobClassMatcher( String classPattern, IClassSchemaPolicy classSchemaPolicy )
			: base() {
			// The policy's rewrite is used exactly as returned, with no trimming or dot
			// replacement here.
			String pattern = classSchemaPolicy.getPatternMatchingFriendlyName( classPattern );
			fGlob = new Glob( pattern );
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls) {
			return IClassMatcher_matches( cls.getClassName() );
		}

		public override bool IClassMatcher_supportsNameMatching() {
			return true;
		}
		

		public override bool IClassMatcher_matches( IClassName className ) {
			bool result = matches( className.getContainerAndPackageAndNameString() );
			if ( result ) {
				CompilerLogDetails curLogDetails = CompilerLogDetailsSession.getCurrent();
				curLogDetails.setSkipCause( CompilerLogDetails.kSkipGlobClassMatcher );
			}
			return result;
		}
		
		public override string ToString() {
			return fGlob.ToString();
		}
		
		private bool matches( String name ) {
			return fGlob.matches( name );
		}
		 
		/// <summary>
		/// Expects a pattern in args[0] and a name in args[1]. It calls the private matches method
		/// directly, so no compiler log details are touched.
		/// </summary>
		[STAThread]
		public static void Main(String[] args) {
			String pattern = args[0];
			String name = args[1];


			DGGlobClassMatcher matcher = new DGGlobClassMatcher(pattern);
			Console.Out.WriteLine( matcher.matches( name ) ? "matches" : "does not match" );
		}
		
		public override int GetHashCode() {
			int result = 17;	
			result = HashCodeUtils.accumulateHashCode( result, fGlob.getPattern() ); 
			return result;
		}
		
		/// <summary>
		/// Two matchers built by different constructors are equal when their final patterns are the
		/// same.
		/// </summary>
		public override bool Equals(Object obj) {
			if ( obj is DGGlobClassMatcher ) {
				DGGlobClassMatcher casted = (DGGlobClassMatcher) obj;
				return fGlob.getPattern().Equals( casted.fGlob.getPattern() );
			}
			return false;
		}

		public override string[] getMatcherKeys()
		{
			return IClassMatcher_Fields.kAllKeys;
		}

		private Glob fGlob;
	}
}

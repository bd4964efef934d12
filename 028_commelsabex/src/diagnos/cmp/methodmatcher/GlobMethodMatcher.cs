using System;

using com.melsabex.diagnos.cmp.log;
using com.melsabex.util;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.methodmatcher
{
	/// <summary>
	/// Defines a method-matcher based on pattern expression (aka glob).
	/// </summary>
	public sealed class GlobMethodMatcher : IMethodMatcher
	{
		private Glob fGlob;
		
		// constructor.
		public GlobMethodMatcher(System.String methodPattern)
		{
			if (methodPattern == null)
			{
				throw new NullReferenceException();
			}
			// Dots in the pattern become slashes so it can be compared with the slash-separated
			// names that getNameString returns; surrounding whitespace is dropped first.
			fGlob = new Glob(methodPattern.Replace('.', '/').Trim());
		}
		
		// interface methods 
		private bool matches(System.String name)
		{
			return fGlob.matches(name);
		}
		// gets the method and class name specified by user. Is a Glob expression. 
		// Updates the log with the method computed
		public bool IMethodMatcher_matches(IModeledMethod method)
		{
			bool isMatch = matches(method.getMethodName().getNameString());
			if (isMatch)
			{
				CompilerLogDetails currentInfo = CompilerLogDetailsSession.getCurrent();
				// Each matcher writes its own skip cause to the current log session, so the log
				// shows which rule selected the method; a later match overwrites it.
				currentInfo.setSkipCause(16384);
				currentInfo.setMethodMatchName(method.getMethodName());
			}
			return isMatch;
		}
		
		public override System.String ToString()
		{
			return "[GlobMethodMatcher: Pattern=" + fGlob + "]";
		}
		public override bool Equals(System.Object o)
		{
			if (o is GlobMethodMatcher)
			{
				GlobMethodMatcher matcher = (GlobMethodMatcher) o;
				// Only the pattern strings are compared, so two matchers built from the same
				// pattern are equal.
				return fGlob.getPattern().Equals(matcher.fGlob.getPattern());
			}
			return false;
		}
		public override int GetHashCode()
		{
			// The hash comes from the text that includes the pattern, so equal matchers hash the
			// same.
			return ToString().GetHashCode();
		}
	}
}

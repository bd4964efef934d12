/*
 * Matches a modeled method whose name loosely matches the name given at construction, as decided
 * by ClassFileUtilities.looselyMatches, and on a match records the named-method skip cause and
 * that configured name in the current compiler log details.
 */
using System;

using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.methodmatcher
{
	/// <summary>
	/// Defines a method-matcher based on method names.
	/// </summary>
	public sealed class NamedMethodMatcher : IMethodMatcher
	{
		private IMethodName fName;
		/// <summary>
		/// constructor
		/// </summary>
		public NamedMethodMatcher(IMethodName name)
		{
			// A null name is rejected up front, so fName is never null in the matching, Equals or
			// ToString code.
			if (name == null)
			{
				throw new NullReferenceException();
			}
			fName = name;
		}
		
		// interface methods 
		public bool IMethodMatcher_matches(IModeledMethod method)
		{
			bool isMatch = ClassFileUtilities.looselyMatches(fName, method.getMethodName());
			if (isMatch)
			{
				CompilerLogDetails currentInfo = CompilerLogDetailsSession.getCurrent();
				currentInfo.setSkipCause(CompilerLogDetails.kSkipNamedMethodMatcher);
				// The configured name is logged, not the matched method's own name.
				currentInfo.setMethodMatchName(fName);
			}
			return isMatch;
		}
		
		public override System.String ToString()
		{
			return "[NamedMethodMatcher: method=" + fName + "]";
		}
		public override bool Equals(System.Object o)
		{
			if (o is NamedMethodMatcher)
			{
				NamedMethodMatcher matcher = (NamedMethodMatcher) o;
				return (fName.Equals(matcher.fName));
			}
			return false;
		}
		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}
	}
}

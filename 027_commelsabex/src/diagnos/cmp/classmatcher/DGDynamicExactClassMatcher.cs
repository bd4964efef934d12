/*
 * Exact matcher marked as dynamic. Matching and name-matching support behave as in the exact
 * matcher, and it exposes the seed class name. The inherited Equals also requires the same runtime
 * type.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using com.melsabex.util.classfile;
	
	public class DGDynamicExactClassMatcher : DGExactClassMatcher, IDynamicClassMatcher
	{
		
		public DGDynamicExactClassMatcher(IClassName seed):base(seed)
		{
		}
		
		public override bool IClassMatcher_matches(IModeledClass cls)
		{
			return base.IClassMatcher_matches(cls);
		}
		
        public override bool IClassMatcher_matches(IClassName className)
		{
			return base.IClassMatcher_matches(className);
		}
		
        public virtual IClassName getClassName()
		{
			return fClassName;
		}
		
        public override bool IClassMatcher_supportsNameMatching()
		{
			return true;
		}
	}
}

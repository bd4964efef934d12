/*
 * Matches a modeled class that is the given class or directly extends or implements it, and
 * otherwise asks a thread-local deep-inheritance helper to decide. Only modeled classes can match;
 * the name overload always returns false. A match records the target class name and skip cause
 * 4096 in the current log details session.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
    using System;
    using com.melsabex.introscope.agent.transformer.dynamic;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.directives.utility;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.util;
    using com.melsabex.util.classfile;
	
	
	public class DGDeepInheritedClassMatcher : AImmutableClassMatcher, IDynamicClassMatcher
	{
		
		public DGDeepInheritedClassMatcher(IClassName className)
		{
			fClassName = className;
		}
        
        /// <summary>
        /// Checks run in this order: a loose match on the class itself (which also tells the helper
        /// that a root was found), a loose match on the direct superclass, direct interface
        /// inheritance, and then the helper. Example: with target T, a class whose superclass is T
        /// returns true at the second step without asking the helper. A class two levels below T
        /// reaches the helper, and with no helper on this thread the answer is false.
        /// </summary>
        private bool executeMatches(IModeledClass cls)
        {
            if (ClassFileUtilities.looselyMatches(fClassName, cls.getClassName()))
            {
                IDeepInheritanceHelper utils = ThreadLocalClassHelper.getDeepInheritanceHelper();
                if (null != utils)
                {
                    utils.noticeFoundRoot(fClassName);
                }
                return true;
            }
            else if (cls.hasSuperClass() && ClassFileUtilities.looselyMatches(fClassName, cls.getSuperClassName()))
            {
                return true;
            }
            else if (cls.inheritsDirectlyFromInterface(fClassName))
            {
                return true;
            }
            else
            {
                IDeepInheritanceHelper utils = ThreadLocalClassHelper.getDeepInheritanceHelper();
                if (null != utils)
                {
                    return utils.addInheritanceMatchRequest(cls, fClassName);
                }
            }
            return false;
        }
		
		public override bool IClassMatcher_supportsNameMatching()
		{
			return false;
		}
		
		public override bool IClassMatcher_matches(IClassName className)
		{
			return false;
		}
		
		public virtual IClassName getClassName()
		{
			return fClassName;
		}
		
		public override int GetHashCode()
		{
			int hashCode = 17;
			hashCode = HashCodeUtils.accumulateHashCode(hashCode, fClassName);
			return hashCode;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj is DGDeepInheritedClassMatcher)
			{
				DGDeepInheritedClassMatcher matcher = (DGDeepInheritedClassMatcher) obj;
				return fClassName.Equals(matcher.fClassName);
			}
			return false;
		}

        public override bool IClassMatcher_matches(IModeledClass cls)
        {
            bool retVal = executeMatches(cls);
            if (retVal)
            {
                CompilerLogDetails details = CompilerLogDetailsSession.getCurrent();
                details.setInheritedClassName(fClassName);
                details.setSkipCause(4096);
            }

            return retVal;
        }

        public override String[] getMatcherKeys()
        {
            return IClassMatcher_Fields.kAllKeys;
         }

        private IClassName fClassName;
	}
}

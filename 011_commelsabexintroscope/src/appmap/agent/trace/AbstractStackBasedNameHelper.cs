/*
 * Implements the local owner storage of AbstractNameHelper as a stack supplied per thread by a
 * subclass, where the top element is the current owner.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.appmap;

namespace com.melsabex.introscope.appmap.agent.trace
{
    public abstract class AbstractStackBasedNameHelper : AbstractNameHelper
    {
        protected internal override IAppMapOwner protectedGetCurrentOwnerName()
        {
            IAppMapOwner appMapOwner = null;
            StackGlue stack = this.getThreadLocalOwnerNameStack();
            if (stack != null && !stack.isEmpty())
                appMapOwner = (IAppMapOwner)stack.peek();
            return appMapOwner;
        }

        protected internal override ListGlue protectedGetCurrentOwnerNames()
        {
            // Returns the stack object itself rather than a copy, or null when the stack is
            // missing or empty.
            ListGlue listGlue = null;
            StackGlue stack = this.getThreadLocalOwnerNameStack();
            if (stack != null && !stack.isEmpty())
                listGlue = stack;
            return listGlue;
        }

        protected internal override void setCurrentOwnerName(IAppMapOwner owner)
        {
            this.getThreadLocalOwnerNameStack().push(owner);
        }

        /// <summary>
        /// Pops the top and reports the new top. With [A, B] and B on top, it removes B and returns
        /// A. It returns null once the stack is empty.
        /// </summary>
        protected internal override IAppMapOwner unsetCurrentOwnerName()
        {
            IAppMapOwner appMapOwner = null;
            StackGlue stack = this.getThreadLocalOwnerNameStack();
            if (stack != null && !stack.isEmpty())
            {
                stack.pop();
                if (!stack.isEmpty())
                    appMapOwner = (IAppMapOwner)stack.peek();
            }
            return appMapOwner;
        }

        protected internal abstract StackGlue getThreadLocalOwnerNameStack();
    }
}

/*
 * Extends ITransactionElement with frontend, backend and fragment flags, component and resource
 * names, discovery-trace marking, and links to other blame points.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IBlameTransactionElement : ITransactionElement
    {
        bool isFrontend();
        bool isBackend();
        bool isFragment();
        bool isFrontendFragment();
        bool isFrontendFragmentHasBeackend();
        /// <summary>
        /// SetFrontendFragment is the only flag setter here; every other flag is read-only through
        /// this interface.
        /// </summary>
        void SetFrontendFragment(bool frontendFragment);
        /// <summary>
        /// Both blame-point getters return this same interface, so elements can link to further
        /// blame points.
        /// </summary>
        IBlameTransactionElement getStartTraceBlamePoint();
        IBlameTransactionElement getPreviousBlamePoint();
        bool hasBackendInStack();
        bool hasFragmentInStack();
        string getComponentName();
        string getResourceName();
        bool evaluateAndUpdateForDiscoveryTrace();
        void markElementForDiscoveryTrace();

        
    }
}

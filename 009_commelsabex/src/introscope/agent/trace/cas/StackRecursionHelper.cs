namespace com.melsabex.introscope.agent.trace.cas
{
    using com.melsabex.util;


    /// <summary>
    /// Deprecated: Never, ever use such kind of service on production code.
    /// </summary>
    public class StackRecursionHelper
    {
        /// <summary>
        /// Default maximum number of parent steps; it can be changed through
        /// initializeMaxRecursionHelper.
        /// </summary>
        public static volatile int kMaxRecursive = 4096; 

        
        /// <summary>
        /// Deprecated: Never, ever use such kind of service on production code.
        /// </summary>
        /// <param name="stackElement"> </param>
        /// <param name="callback">
        /// @return </param>
        public static IStackElement staticSafeRecurseAccessParent( IStackElement stackElement, IStackElementCallbackOnRecursion callback )
        {
            return staticSafeRecurseAccessParent( stackElement, callback, kMaxRecursive );
        }
        /// <summary>
        /// Deprecated: Never, ever use such kind of service on production code.
        /// </summary>
        /// <param name="stackElement"> </param>
        /// <param name="callback"> </param>
        /// <param name="maxRecursion">
        /// @return </param>
        public static IStackElement staticSafeRecurseAccessParent( IStackElement stackElement, IStackElementCallbackOnRecursion callback, int maxRecursion )
        {
            // Walks parent links one element at a time instead of recursing, so a long chain does
            // not grow the call stack.
            IStackElement storedElement = stackElement;
            int c = 0;
            while( storedElement != null )
            {
                if( callback.doOnElement( storedElement ) )
                {
                    // Returns the first element the callback accepts; null means the walk reached
                    // the end of the chain.
                    return storedElement;
                }

                storedElement = storedElement.getParent();

                c++;
                // Up to maxRecursion + 1 elements are visited before this throws; for example, a
                // limit of 2 allows three elements.
                if( c > maxRecursion )
                {
                    throw new TransactionTransitionException( "Max number of element in the stack exceeded" );
                }
            }
            return storedElement;

        }
        /// <summary>
        /// Deprecated: Never, ever use such kind of service on production code.
        /// </summary>
        /// <param name="stackElement"> </param>
        /// <param name="callback"> </param>
        /// <param name="maxRecursion">
        /// @return </param>
        public static void staticSafeRecurseAccessAll( IStackElement stackElement, IStackElementCallbackOnRecursion callback, int maxRecursion )
        {
            // Same walk as above, but the callback result is ignored and every element is visited.
            IStackElement storedElement = stackElement;
            int c = 0;
            while( storedElement != null )
            {
                callback.doOnElement( storedElement );

                storedElement = storedElement.getParent();

                c++;
                // On reaching the limit this stops quietly instead of throwing.
                if( c > maxRecursion )
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Deprecated: Never, ever use such kind of service on production code.
        /// </summary>
        /// <param name="txnElement"> </param>
        /// <param name="callback"> </param>
        /// <param name="maxRecursion">
        /// @return </param>

        public static ITransactionElement staticSafeRecurseAccessParent( ITransactionElement txnElement, ITransactionElementCallbackOnRecursion callback, int maxRecursion )
        {
            ITransactionElement storedElement = txnElement;
            int c = 0;
            while( storedElement != null )
            {
                if( callback.doOnElement( storedElement ) )
                {
                    return storedElement;
                }

                storedElement = storedElement.getParent();

                c++;
                // Same limit rule as for stack elements: more than maxRecursion parent steps
                // throws.
                if( c > maxRecursion )
                {
                    throw new TransactionTransitionException( "Max number of transaction elements in the stack exceeded" );
                }
            }
            return storedElement;

        }

        public static void initializeMaxRecursionHelper( int value )
        {
            // Written to a volatile field, so later walks on any thread see the new limit.
            kMaxRecursive = value;
        }
    }
}

/*
 * Decides which transaction children have gone stale and tears down the subtrees that are removed.
 * The current time and cutoff are fixed at construction, so one instance represents one harvesting
 * pass. removeElement counts how many passes in a row an element has been stale and approves
 * removal only after that count exceeds the attempt limit. A touch within the cutoff resets the
 * count. onPostRemove then notifies the removed element and clears its children.
 */
using System;

using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.cas;

using com.melsabex.introscope.agent.trace.cas.impl;


namespace com.melsabex.introscope.agent.trace.hc2
{
    class VerifyAgingChildrenEditor : IChildEditor
    {
        /// <summary>
        /// Cached once, so a change in trace level is not seen until a new editor is built.
        /// </summary>
        private bool isTraceEnabled;
        private long nowInMillis;
        private IModuleFeedbackChannel feedback;
        private long cutoffDate;
        private int agingAttemptCount;

        internal VerifyAgingChildrenEditor(IModuleFeedbackChannel feedback, long nowInMillis, long cutoff, int agingAttempt)
        {
            this.nowInMillis = nowInMillis;
            this.cutoffDate = cutoff;
            this.agingAttemptCount = agingAttempt;
            this.feedback = feedback;
            this.isTraceEnabled = feedback.isTraceEnabled(MelsabexTransactionStructure.kMelsabexHarvestingModule);
        }

        public virtual Boolean removeElement(ITransactionElement e, Object key)
        {
            /* Unwrap key element from a SetElement */
            ITransactionElement keyElement = e;
            // The aging count lives on the wrapped element, but staleness below is still read from
            // the wrapper e.
            if (keyElement is SetElement)
            {
                keyElement = ((SetElement)keyElement).getElement();
            }

            /* Key element needs to be AbstractTransactionElement in order to track aging count */
            if (keyElement is AbstractTransactionElement)
            {
                AbstractTransactionElement aKeyElement = (AbstractTransactionElement)keyElement;

                // Example: now 10000, lastTouched 4000, cutoff 5000 gives elapsed 6000 >= 5000, so
                // the element counts as stale.
                if (this.nowInMillis - e.lastTouched() >= cutoffDate)
                {

                    /* Keeps track of aging status and returns incremented age count */
                    int agingCount = aKeyElement.increaseAgingCount();

                    if (isTraceEnabled)
                    {
                        feedback.trace(MelsabexTransactionStructure.kMelsabexHarvestingModule, e.ToString() + " is aging out candidate. The aging count is " + agingCount);
                    }

                    /* It is finally aged out once the configured attempt count is exceeded */
                    if (agingCount > agingAttemptCount)
                    {
                        if (isTraceEnabled)
                        {
                            feedback.trace(MelsabexTransactionStructure.kMelsabexHarvestingModule, e.ToString() + " is aging out.");
                        }
                        return true;
                    }
                }
                else
                {
                    /* Reset count */
                    aKeyElement.resetAgingCount();
                }
            }

            // Elements that are not AbstractTransactionElement are never approved for removal
            // here.
            return false;

        }

        public virtual void onPostRemove(ITransactionElement removed)
        {
            // The walk uses an explicit stack rather than recursion, and the reader cr comes from
            // that same stack.
            AChildReadEditorStack stack = new AChildReadEditorStack();

            stack.push(removed);
            IChildRead cr = stack.getEditor();
            while (!stack.isEmpty())
            {
                ITransactionElement theElement = (ITransactionElement)stack.pop();
                if (theElement != null)
                {
                    theElement.notifyRemoved();
                    if (theElement is IEditableTransactionElement)
                    {
                        IEditableTransactionElement ed = (IEditableTransactionElement)theElement;
                        ed.offerChildrenForRead(cr);
                        // Children must be offered to cr before clearing. Reversing these two
                        // calls would leave nothing to read.
                        ed.clearAllChildren();
                    }
                }
            }
        }
    }

}

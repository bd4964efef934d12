/*
 * Child editor that detaches one specific child from a transaction tree and then tears down
 * everything beneath it. removeElement matches only that child and looks through a SetElement
 * wrapper. onPostRemove walks the removed subtree with an explicit stack instead of recursion. It
 * tells each element it was removed and clears the children of every editable element.
 */
using System;

namespace com.melsabex.introscope.agent.trace.hc2
{
    using IChildEditor = com.melsabex.introscope.agent.trace.cas.IChildEditor;
    using IEditableTransactionElement = com.melsabex.introscope.agent.trace.cas.IEditableTransactionElement;
    using ITransactionElement = com.melsabex.introscope.agent.trace.cas.ITransactionElement;
    using SetElement = com.melsabex.introscope.agent.trace.cas.SetElement;
    using AChildReadEditorStack = com.melsabex.introscope.agent.trace.cas.impl.AChildReadEditorStack;
    using IChildRead = com.melsabex.introscope.agent.trace.cas.IChildRead;

    using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;

    
    internal class RemoveSubtreeEditor : IChildEditor
    {
        private bool isTraceEnabled;
        private IModuleFeedbackChannel feedback;
        private ITransactionElement fChild;
        internal RemoveSubtreeEditor(IModuleFeedbackChannel feedback, ITransactionElement element)
        {
            this.feedback = feedback;
            fChild = element;
            // The trace flag is read once, at construction, for the harvesting module.
            isTraceEnabled = feedback.isTraceEnabled(MelsabexTransactionStructure.kMelsabexHarvestingModule);
        }

        public virtual bool removeElement(ITransactionElement e, System.Object key)
        {
            ITransactionElement check = e;
            // SetElement wrappers are unwrapped so the comparison is against the element they
            // hold; the match is by reference, not by equality.
            if (check is SetElement)
                check = ((SetElement)check).getElement();

            // very tricky here, since other writers may come in and add other value. We don't care at this point,
            // since we are getting everything out.
            if (check == fChild)
                return true;
            return false;
        }

        public virtual void onPostRemove(ITransactionElement removed)
        {
            // DFS the removed subtree.

            AChildReadEditorStack stack = new AChildReadEditorStack();
            stack.push(removed);

            // send nothing
            IChildRead emptyEditor = stack.getEditor();

            // Null entries are skipped. Each element is notified before its children are touched.
            while (!stack.isEmpty())
            {
                ITransactionElement current = (ITransactionElement)stack.pop();

                if (current != null)
                {
                    current.notifyRemoved();
                    if (current is IEditableTransactionElement)
                    {
                        IEditableTransactionElement traversable = (IEditableTransactionElement)current;
                        // Children are offered to the editor taken from this same stack before
                        // clearAllChildren empties them; swapping these two calls would leave
                        // nothing to offer.
                        traversable.offerChildrenForRead(emptyEditor);
                        traversable.clearAllChildren();
                    }
                }
            }
        }
    }
}

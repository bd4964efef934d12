/*
 * Decides which transaction elements age out of the tree and cleans up after they are removed.
 * removeElement asks the subclass's meetsAgingCriterion, logs a debug line when it holds, and
 * returns that verdict so the caller removes the element. onPostRemove then walks the removed
 * subtree with an explicit stack, telling each element it was removed and emptying editable
 * elements of their children.
 */
namespace com.melsabex.introscope.agent.trace.hc2
{

	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using AChildReadEditorStack = com.melsabex.introscope.agent.trace.cas.impl.AChildReadEditorStack;

	public abstract class AAgingChildrenEditor : com.melsabex.introscope.agent.trace.cas.IChildEditor
	{
		protected internal IModuleFeedbackChannel feedback;

		public AAgingChildrenEditor(IModuleFeedbackChannel feedback)
		{
			this.feedback = feedback;
		}

		/// <summary>
		/// The return value is the subclass verdict unchanged; the only extra effect is the debug
		/// message naming the element.
		/// </summary>
		public virtual bool removeElement(com.melsabex.introscope.agent.trace.cas.ITransactionElement e, object key)
		{
			if (meetsAgingCriterion(e, key))
			{
				feedback.debug(MelsabexTransactionStructure.kMelsabexHarvestingModule, e.ToString() + " is aged out.");
				return true;
			}
			else
			{
				return false;
			}
		}

		protected abstract bool meetsAgingCriterion(com.melsabex.introscope.agent.trace.cas.ITransactionElement element, object key);

		public virtual void onPostRemove(com.melsabex.introscope.agent.trace.cas.ITransactionElement removed)
		{
			// do a depth first search of the tree marking node removed
			AChildReadEditorStack stackProgressLoop = new AChildReadEditorStack();
			stackProgressLoop.push(removed);
			// Elements offered to this editor are what keep the loop going past the first element,
			// since nothing else in this method pushes onto the stack.
			com.melsabex.introscope.agent.trace.cas.IChildRead editor = stackProgressLoop.getEditor();
			while (!stackProgressLoop.isEmpty())
			{
				com.melsabex.introscope.agent.trace.cas.ITransactionElement element = (com.melsabex.introscope.agent.trace.cas.ITransactionElement) stackProgressLoop.pop();
				if (element != null)
				{
					element.notifyRemoved();
					if (element is com.melsabex.introscope.agent.trace.cas.IEditableTransactionElement)
					{
						com.melsabex.introscope.agent.trace.cas.IEditableTransactionElement editable = (com.melsabex.introscope.agent.trace.cas.IEditableTransactionElement) element;
						editable.offerChildrenForRead(editor);
						// Clearing comes only after the children were offered to the editor; done
						// first, the subtree below this element would not be reached.
						editable.clearAllChildren();
					}
				}
			}
		}
	}

}

/*
 * A stack of transaction elements that can be filled through an IChildRead editor. The default
 * editor pushes each element it reads onto this stack, and setEditor swaps in another reader.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.trace.cas.impl
{
	public class AChildReadEditorStack : StackGlue
	{
		private const long serialVersionUID = 1L;
		
		private IChildRead editor;
		
		/// <summary>
		/// The default editor keeps the stack that created it, so its readElement calls push onto
		/// that instance.
		/// </summary>
		private class AnonymousClassIChildRead : IChildRead
		{
			public AnonymousClassIChildRead(AChildReadEditorStack enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(AChildReadEditorStack enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AChildReadEditorStack enclosingInstance;
			public AChildReadEditorStack Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual void  readElement(ITransactionElement e)
			{
				Enclosing_Instance.push(e);
			}
		}
		public AChildReadEditorStack()
		{
			editor = new AnonymousClassIChildRead(this);
		}
		
		virtual public IChildRead getEditor()
		{
			return editor;
		}
		
		/// <summary>
		/// After a replacement, elements read through getEditor() reach this stack only if the new
		/// reader pushes them itself.
		/// </summary>
		virtual public void  setEditor(IChildRead newEditor)
		{
			editor = newEditor;
		}
	}
}

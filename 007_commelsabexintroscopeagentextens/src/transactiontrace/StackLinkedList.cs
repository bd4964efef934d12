/*
 * Holds the component stack as a doubly linked list of TransactionStackElement nodes that grows
 * and shrinks only at the tail. The add method links a node after the tail through addAfter,
 * removeLast unlinks it, and each keeps head, tail and the count in step. Several methods assert
 * that the list is either fully empty (both ends null, count zero) or fully set (both ends
 * non-null, count positive).
 */
namespace com.melsabex.introscope.agent.extensions.transactiontrace
{
	/// <summary>
	/// A class that encapsulates a simple linked list that allows addition and removal of elements at
	/// the tail.  The list is composed of TransactionStackElements and can report
	/// the current size.  Based on <tt>java.util.LinkedList</tt>.
	/// </summary>
	public partial class BoundaryOnlyBlameStack
	{
		private class StackLinkedList
		{
			private TransactionStackElement head, tail;
			private int size_Renamed_Field;

			internal StackLinkedList()
			{
				init();
			}

			private void init()
			{
				head = tail = null;
				size_Renamed_Field = 0;
			}

			internal virtual void clear()
			{
				// Only the head and tail references and the count are reset; the nodes keep their
				// own links.
				init();
			}

			internal virtual void add(TransactionStackElement e)
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert((head == null && tail == null && size_Renamed_Field == 0) || (head != null && tail != null && size_Renamed_Field > 0));

				if (tail == null)
				{
					head = tail = e;
				}
				else
				{
					// addAfter sets the old tail's next link and the new node's previous link;
					// tail itself is moved below for both branches.
					e.addAfter(tail);
				}

				tail = e;
				size_Renamed_Field++;
			}

			internal virtual TransactionStackElement getHead()
			{
				return head;
			}

			internal virtual TransactionStackElement getTail()
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert((head == null && tail == null && size_Renamed_Field == 0) || (head != null && tail != null && size_Renamed_Field > 0));
				return tail;
			}

			public virtual int getSize()
			{
				return size_Renamed_Field;
			}

			internal virtual TransactionStackElement removeLast()
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert((head == null && tail == null && size_Renamed_Field == 0) || (head != null && tail != null && size_Renamed_Field > 0));

				TransactionStackElement t = tail;
				// On an empty list nothing changes and null is returned.
				if (t != null)
				{
					tail = t.fPrevious;
					if (tail != null)
					{
						tail.fNext = null;
					}
					else
					{
						// The removed node was the only one, so head is cleared too and the count
						// drops from 1 to 0.
						head = null;
					}

					size_Renamed_Field--;
				}

				return t;
			}

			internal virtual bool isEmpty()
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert((head == null && tail == null && size_Renamed_Field == 0) || (head != null && tail != null && size_Renamed_Field > 0));
				return size_Renamed_Field == 0;
			}

			internal virtual int size()
			{
				com.melsabex.wilyassert.Assertion.melsabexAssert((head == null && tail == null && size_Renamed_Field == 0) || (head != null && tail != null && size_Renamed_Field > 0));
				return size_Renamed_Field;
			}
		}
	}

}

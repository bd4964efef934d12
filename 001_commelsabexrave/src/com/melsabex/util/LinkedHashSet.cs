/*
 * A set that keeps elements in insertion order by pairing a hash map with a singly linked list of
 * nodes that starts at a dummy head. The map holds, for each element, the node before it rather
 * than its own node, so remove can unlink an element without walking the list. add appends after
 * fTail, iterators walk forward from the node after the head, and remove and clear keep fTail on
 * the last node.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.util {
	using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
	/// <summary> Linked HashSet implementation
	/// 
	/// </summary>
	
	public sealed class LinkedHashSet : SetGlue, CollectionGlue, System.ICloneable {
		private void  InitBlock() {
			fHead = new LinkedHashSet.Node(null);
			fTail = fHead;
		}
		
		/// <summary>
		/// Maps each element to its predecessor node; the head stands before the first element, so
		/// a stored value is never null and contains can test for null.
		/// </summary>
		private HashMapGlue fHash = new HashMapGlue();
		private LinkedHashSet.Node fHead; //dummy header node to simplify logic
		/// <summary>
		/// Last node in the list, or fHead itself when the set is empty.
		/// </summary>
		private LinkedHashSet.Node fTail;
		
		public LinkedHashSet() {
			InitBlock();
		}
		
		public LinkedHashSet(CollectionGlue c)
		{
			InitBlock();
			IteratorGlue it = c.iterator();
			
			while (it.hasNext()) {
				add(it.next());
			}
		}
		
		public int size() {
			return fHash.size();
		}
		
		public bool isEmpty() {
			return fHash.size() == 0;
		}
		
		public bool contains(System.Object o) {
			return fHash.getValue(o) != null;
		}
		
		public IteratorGlue iterator() {
			return new NodeDataIterator(this, fHead.fNext);
		}
		
		public System.Object[] toArray() {
			System.Object[] arr = new System.Object[fHash.size()];
			copyIntoArray(arr);
			return arr;
		}
		
		public System.Object[] toArray(System.Object[] a) {
			System.Object[] arr = a;
			if (a.Length < fHash.size())
			{
				// A target that is too small is replaced by a new array of the same element type;
				// a larger one keeps its slots past size() as they were.
				arr = (System.Object[]) System.Array.CreateInstance(a.GetType().GetElementType(), fHash.size());
			}
			
			copyIntoArray(arr);
			return arr;
		}
		
		private void  copyIntoArray(System.Object[] tgt) {
			int idx = 0;
			IteratorGlue it = iterator();
			while (it.hasNext()) {
				tgt[idx] = it.next();
				idx++;
			}
		}
		
		public bool add(System.Object o) {
			if (o == null)
				throw new System.NullReferenceException();
			
			// A duplicate returns false and keeps its first position; re-adding does not move it
			// to the end.
			if (contains(o))
				return false;
			
			//add at the end
			fTail.fNext = new LinkedHashSet.Node(o, null);
			// The old tail becomes the new element's predecessor, which is the value the map
			// keeps.
			fHash.put(o, fTail);
			fTail = fTail.fNext;
			return true;
		}
		
		public bool remove(System.Object o) {
			LinkedHashSet.Node n = (LinkedHashSet.Node) fHash.getValue(o);
			if (n == null)
				return false;
			// Skips the element's node; e.g. for A,B,C removing B links A to C, and C's entry is
			// then repointed from B's node to A's node.
			n.fNext = n.fNext.fNext;
			if (n.fNext != null)
			{
				fHash.put((n.fNext).fData, n);
			}
			else
			{
				// When the removed element was last, its predecessor becomes the tail.
				fTail = n;
			}
			fHash.remove(o);
			return true;
		}
		
		public bool containsAll(CollectionGlue c) {
			IteratorGlue it = c.iterator();
			while (it.hasNext()) {
				if (!contains(it.next()))
					return false;
			}
			return true;
		}
		
		public bool addAll(CollectionGlue c) {
			bool changed = false;
			IteratorGlue it = c.iterator();
			while (it.hasNext()) {
				changed |= add(it.next());
			}
			return changed;
		}
		
		public bool retainAll(CollectionGlue c) {
			bool changed = false;
			IteratorGlue it = iterator();
			while (it.hasNext()) {
				System.Object o = it.next();
				if (!c.contains(o))
				{
					// Safe to remove here because next() has already moved past the returned node.
					remove(o);
					changed = true;
				}
			}
			return changed;
		}
		
		public bool removeAll(CollectionGlue c) {
			bool changed = false;
			IteratorGlue it = c.iterator();
			while (it.hasNext()) {
				changed |= remove(it.next());
			}
			return changed;
		}
		
		public void  clear() {
			fHash.clear();
			fHead.fNext = null;
			fTail = fHead;
		}
		
		public System.Object Clone() {
			// Copies in iteration order; the elements themselves are shared, not copied.
			return new LinkedHashSet(this);
		}
		
		public override bool Equals(System.Object other) {
			if (other == null || !(other.GetType().Equals(GetType())))
				return false;
			
			IteratorGlue it1 = iterator();
			IteratorGlue it2 = ((CollectionGlue) other).iterator();
			
			while (it1.hasNext() && it2.hasNext()) {
				if (!it1.next().Equals(it2.next()))
					return false;
			}
			// Equal only if both iterators run out together, so one list being a prefix of the
			// other is unequal.
			return !(it1.hasNext() || it2.hasNext());
		}
		
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		/// <summary> Node class for LinkedHashSet
		/// 
		/// </summary>
		public class Node {
			internal System.Object fData;
			internal LinkedHashSet.Node fNext;
			
			public Node(System.Object data):this(data, null) {
			}
			
			public Node(System.Object data, LinkedHashSet.Node next) {
				fData = data;
				fNext = next;
			}
			
			public LinkedHashSet.Node getNext() {
				return fNext;
			}
			
			public void  setNext(LinkedHashSet.Node next) {
				fNext = next;
			}
			
			public System.Object getObject() {
				return fData;
			}
			
			public override int GetHashCode() {
				return fData.GetHashCode();
			}
			
			public override bool Equals(System.Object o) {
				if (o == null || !(o is LinkedHashSet.Node))
					return false;
				
				LinkedHashSet.Node n = (LinkedHashSet.Node) o;
				return (fData.Equals(n.fData));
			}
		}
		/// <summary> Template iterator for Node data objects
		/// 
		/// </summary>
		private class NodeDataIterator : IteratorGlue {
			private void  InitBlock(LinkedHashSet enclosingInstance) {
				this.enclosingInstance = enclosingInstance;
			}
			
			private LinkedHashSet enclosingInstance;
			public LinkedHashSet Enclosing_Instance {
				get {
					return enclosingInstance;
				}
				
			}
			private LinkedHashSet.Node fCurrent;
			private System.Object fLast;
			
			public NodeDataIterator(LinkedHashSet enclosingInstance, LinkedHashSet.Node head) {
				InitBlock(enclosingInstance);
				fCurrent = head;
			}
			
			public bool hasNext() {
				return fCurrent != null;
			}
			
			public System.Object next() {
				if (!hasNext()) {
					throw new System.ArgumentOutOfRangeException("No more elements.");
				}
				
				LinkedHashSet.Node n = fCurrent;
				// Advances before returning, so removing the returned element leaves the walk
				// intact.
				fCurrent = fCurrent.fNext;
				fLast = n.fData;
				
				return n.fData;
			}
			
			public void  remove() {
				Enclosing_Instance.remove(fLast);
			}
		}
	}
}

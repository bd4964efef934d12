using System;
using System.Collections;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Static helpers over the collection glue, as java.util.Collections: sorting, synchronized and
	/// unmodifiable wrappers, and the shared empty collections.
	/// </summary>
	public abstract class CollectionsGlue
	{
		/// <summary>
		/// An empty list; changing it throws NotSupportedException.
		/// </summary>
		public static readonly ListGlue EMPTY_LIST = new UnmodifiableList(new ArrayListGlue(0));

		/// <summary>
		/// An empty set; changing it throws NotSupportedException.
		/// </summary>
		public static readonly SetGlue EMPTY_SET = new UnmodifiableSet(new HashSetGlue(0));

		/// <summary>
		/// An empty map; changing it throws NotSupportedException.
		/// </summary>
		public static readonly MapGlue EMPTY_MAP = new UnmodifiableMap(new HashMapGlue(0));

		/// <summary>
		/// Sorts list into the ascending IComparable order of its elements. The sort is stable: equal
		/// elements keep their order.
		/// </summary>
		public static void sort(ListGlue list)
		{
			Object[] elements = list.toArray();
			ArraysGlue.sort(elements);
			writeBack(list, elements);
		}

		/// <summary>
		/// Sorts list by comparator (the IComparable order when null). The sort is stable.
		/// </summary>
		public static void sort(ListGlue list, IComparer comparator)
		{
			Object[] elements = list.toArray();
			ArraysGlue.sort(elements, comparator == null ? Comparer.Default : comparator);
			writeBack(list, elements);
		}

		private static void writeBack(ListGlue list, Object[] elements)
		{
			for (int i = 0; i < elements.Length; i++)
			{
				list.setValue(i, elements[i]);
			}
		}

		/// <summary>
		/// A map whose every call locks the returned wrapper; callers lock the wrapper themselves
		/// around iterating its views.
		/// </summary>
		public static MapGlue synchronizedMap(MapGlue m)
		{
			return new SynchronizedMap(m);
		}

		/// <summary>
		/// A list whose every call locks the returned wrapper; callers lock the wrapper themselves
		/// around iterating it.
		/// </summary>
		public static ListGlue synchronizedList(ListGlue list)
		{
			return new SynchronizedList(list);
		}

		/// <summary>
		/// A set whose every call locks the returned wrapper; callers lock the wrapper themselves
		/// around iterating it.
		/// </summary>
		public static SetGlue synchronizedSet(SetGlue s)
		{
			return new SynchronizedSet(s, null);
		}

		/// <summary>
		/// A read-only view of s: reads see its changes, changing calls throw NotSupportedException.
		/// </summary>
		public static SetGlue unmodifiableSet(SetGlue s)
		{
			return new UnmodifiableSet(s);
		}

		/// <summary>
		/// A read-only view of list: reads see its changes, changing calls throw NotSupportedException.
		/// </summary>
		public static ListGlue unmodifiableList(ListGlue list)
		{
			return new UnmodifiableList(list);
		}

		/// <summary>
		/// A read-only view of m: reads see its changes, changing calls throw NotSupportedException.
		/// </summary>
		public static MapGlue unmodifiableMap(MapGlue m)
		{
			return new UnmodifiableMap(m);
		}

		private static NotSupportedException unmodifiable()
		{
			return new NotSupportedException("The collection cannot be modified.");
		}

		/// <summary>
		/// Locks fMutex (the wrapper itself unless another owner is given) around every call to the
		/// wrapped collection. The iterator is the wrapped one, unlocked.
		/// </summary>
		[Serializable]
		internal class SynchronizedCollection : CollectionGlue
		{
			internal readonly CollectionGlue fCollection;
			internal readonly Object fMutex;

			internal SynchronizedCollection(CollectionGlue c, Object mutex)
			{
				fCollection = c;
				fMutex = mutex == null ? this : mutex;
			}

			public bool add(Object o) { lock (fMutex) { return fCollection.add(o); } }
			public bool addAll(CollectionGlue c) { lock (fMutex) { return fCollection.addAll(c); } }
			public void clear() { lock (fMutex) { fCollection.clear(); } }
			public bool contains(Object o) { lock (fMutex) { return fCollection.contains(o); } }
			public bool containsAll(CollectionGlue c) { lock (fMutex) { return fCollection.containsAll(c); } }
			public bool isEmpty() { lock (fMutex) { return fCollection.isEmpty(); } }
			public IteratorGlue iterator() { return fCollection.iterator(); }
			public bool remove(Object o) { lock (fMutex) { return fCollection.remove(o); } }
			public bool removeAll(CollectionGlue c) { lock (fMutex) { return fCollection.removeAll(c); } }
			public bool retainAll(CollectionGlue c) { lock (fMutex) { return fCollection.retainAll(c); } }
			public int size() { lock (fMutex) { return fCollection.size(); } }
			public Object[] toArray() { lock (fMutex) { return fCollection.toArray(); } }
			public Object[] toArray(Object[] a) { lock (fMutex) { return fCollection.toArray(a); } }
			public override bool Equals(Object o) { lock (fMutex) { return o == this || fCollection.Equals(o); } }
			public override int GetHashCode() { lock (fMutex) { return fCollection.GetHashCode(); } }
			public override String ToString() { lock (fMutex) { return fCollection.ToString(); } }
		}

		[Serializable]
		internal class SynchronizedSet : SynchronizedCollection, SetGlue
		{
			internal SynchronizedSet(SetGlue s, Object mutex) : base(s, mutex)
			{
			}
		}

		[Serializable]
		internal class SynchronizedList : SynchronizedCollection, ListGlue
		{
			private readonly ListGlue fList;

			internal SynchronizedList(ListGlue list) : base(list, null)
			{
				fList = list;
			}

			public void add(int index, Object o) { lock (fMutex) { fList.add(index, o); } }
			public bool addAll(int index, CollectionGlue c) { lock (fMutex) { return fList.addAll(index, c); } }
			public Object getValue(int index) { lock (fMutex) { return fList.getValue(index); } }
			public int indexOf(Object o) { lock (fMutex) { return fList.indexOf(o); } }
			public int lastIndexOf(Object o) { lock (fMutex) { return fList.lastIndexOf(o); } }
			public Object remove(int index) { lock (fMutex) { return fList.remove(index); } }
			public Object setValue(int index, Object element) { lock (fMutex) { return fList.setValue(index, element); } }
			public ListGlue subList(int fromIndex, int toIndex) { lock (fMutex) { return fList.subList(fromIndex, toIndex); } }
		}

		[Serializable]
		internal class SynchronizedMap : MapGlue
		{
			private readonly MapGlue fMap;

			internal SynchronizedMap(MapGlue m)
			{
				fMap = m;
			}

			public void clear() { lock (this) { fMap.clear(); } }
			public bool containsKey(Object key) { lock (this) { return fMap.containsKey(key); } }
			public bool containsValue(Object valueToTest) { lock (this) { return fMap.containsValue(valueToTest); } }
			public SetGlue entrySet() { lock (this) { return new SynchronizedSet(fMap.entrySet(), this); } }
			public Object getValue(Object key) { lock (this) { return fMap.getValue(key); } }
			public bool isEmpty() { lock (this) { return fMap.isEmpty(); } }
			public SetGlue keySet() { lock (this) { return new SynchronizedSet(fMap.keySet(), this); } }
			public Object put(Object key, Object newValue) { lock (this) { return fMap.put(key, newValue); } }
			public void putAll(MapGlue t) { lock (this) { fMap.putAll(t); } }
			public Object remove(Object key) { lock (this) { return fMap.remove(key); } }
			public int size() { lock (this) { return fMap.size(); } }
			public CollectionGlue values() { lock (this) { return new SynchronizedCollection(fMap.values(), this); } }
			public override bool Equals(Object o) { lock (this) { return o == this || fMap.Equals(o); } }
			public override int GetHashCode() { lock (this) { return fMap.GetHashCode(); } }
			public override String ToString() { lock (this) { return fMap.ToString(); } }
		}

		/// <summary>
		/// Passes reads to the wrapped collection; changing calls, including the iterator's remove,
		/// throw NotSupportedException.
		/// </summary>
		[Serializable]
		internal class UnmodifiableCollection : CollectionGlue
		{
			internal readonly CollectionGlue fCollection;

			internal UnmodifiableCollection(CollectionGlue c)
			{
				fCollection = c;
			}

			public bool add(Object o) { throw unmodifiable(); }
			public bool addAll(CollectionGlue c) { throw unmodifiable(); }
			public void clear() { throw unmodifiable(); }
			public bool contains(Object o) { return fCollection.contains(o); }
			public bool containsAll(CollectionGlue c) { return fCollection.containsAll(c); }
			public bool isEmpty() { return fCollection.isEmpty(); }
			public IteratorGlue iterator() { return new UnmodifiableIterator(fCollection.iterator()); }
			public bool remove(Object o) { throw unmodifiable(); }
			public bool removeAll(CollectionGlue c) { throw unmodifiable(); }
			public bool retainAll(CollectionGlue c) { throw unmodifiable(); }
			public int size() { return fCollection.size(); }
			public Object[] toArray() { return fCollection.toArray(); }
			public Object[] toArray(Object[] a) { return fCollection.toArray(a); }
			public override bool Equals(Object o) { return o == this || fCollection.Equals(o); }
			public override int GetHashCode() { return fCollection.GetHashCode(); }
			public override String ToString() { return fCollection.ToString(); }
		}

		[Serializable]
		internal class UnmodifiableSet : UnmodifiableCollection, SetGlue
		{
			internal UnmodifiableSet(SetGlue s) : base(s)
			{
			}
		}

		[Serializable]
		internal class UnmodifiableList : UnmodifiableCollection, ListGlue
		{
			private readonly ListGlue fList;

			internal UnmodifiableList(ListGlue list) : base(list)
			{
				fList = list;
			}

			public void add(int index, Object o) { throw unmodifiable(); }
			public bool addAll(int index, CollectionGlue c) { throw unmodifiable(); }
			public Object getValue(int index) { return fList.getValue(index); }
			public int indexOf(Object o) { return fList.indexOf(o); }
			public int lastIndexOf(Object o) { return fList.lastIndexOf(o); }
			public Object remove(int index) { throw unmodifiable(); }
			public Object setValue(int index, Object element) { throw unmodifiable(); }
			public ListGlue subList(int fromIndex, int toIndex) { return new UnmodifiableList(fList.subList(fromIndex, toIndex)); }
		}

		[Serializable]
		internal class UnmodifiableMap : MapGlue
		{
			private readonly MapGlue fMap;

			internal UnmodifiableMap(MapGlue m)
			{
				fMap = m;
			}

			public void clear() { throw unmodifiable(); }
			public bool containsKey(Object key) { return fMap.containsKey(key); }
			public bool containsValue(Object valueToTest) { return fMap.containsValue(valueToTest); }
			public SetGlue entrySet() { return new UnmodifiableSet(fMap.entrySet()); }
			public Object getValue(Object key) { return fMap.getValue(key); }
			public bool isEmpty() { return fMap.isEmpty(); }
			public SetGlue keySet() { return new UnmodifiableSet(fMap.keySet()); }
			public Object put(Object key, Object newValue) { throw unmodifiable(); }
			public void putAll(MapGlue t) { throw unmodifiable(); }
			public Object remove(Object key) { throw unmodifiable(); }
			public int size() { return fMap.size(); }
			public CollectionGlue values() { return new UnmodifiableCollection(fMap.values()); }
			public override bool Equals(Object o) { return o == this || fMap.Equals(o); }
			public override int GetHashCode() { return fMap.GetHashCode(); }
			public override String ToString() { return fMap.ToString(); }
		}

		private class UnmodifiableIterator : IteratorGlue
		{
			private readonly IteratorGlue fIterator;

			internal UnmodifiableIterator(IteratorGlue iterator)
			{
				fIterator = iterator;
			}

			public bool hasNext() { return fIterator.hasNext(); }
			public Object next() { return fIterator.next(); }
			public void remove() { throw unmodifiable(); }
		}
	}
}

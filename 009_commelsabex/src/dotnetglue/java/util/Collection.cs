/*
 * Mirrors Java's Collection, Enumeration, Iterator, List, ListIterator, Map entry, Map, Queue,
 * SortedMap and SortedSet interfaces, with elements typed as object. Element access that Java
 * names get and set is named getValue and setValue here. Sorted types expose their ordering as a
 * System.Collections.IComparer.
 */
using System;
using System.Collections;

namespace com.melsabex.dotnetglue.java.util
{
    public interface CollectionGlue
    {
        bool add(Object o);

        bool addAll(CollectionGlue c);

        void clear();

        bool contains(Object o);

        bool containsAll(CollectionGlue c);

        bool isEmpty();

        IteratorGlue iterator();

        bool remove(Object o);

        bool removeAll(CollectionGlue c);

        bool retainAll(CollectionGlue c);
        int size();
        Object[] toArray();

        /// <summary>
        /// The array parameter is typed Object[], so this signature does not constrain the element
        /// type of the result.
        /// </summary>
        Object[] toArray(Object[] a);
    }

    public interface EnumerationGlue
    {
        bool hasMoreElements();

        Object nextElement();
    }

    public interface IteratorGlue
    {
        bool hasNext();
        Object next();
        void remove();
    }

    public interface ListGlue : CollectionGlue
    {
        void add(int index, Object o);
        bool addAll(int index, CollectionGlue c);
        Object getValue(int index);
        int indexOf(Object o);
        int lastIndexOf(Object o);
        Object remove(int index);
        Object setValue(int index, Object element);
        /// <summary>
        /// subList returns ListGlue, so a sublist offers the full list interface, including indexed
        /// add and remove.
        /// </summary>
        ListGlue subList(int fromIndex, int toIndex);
    }

    public interface ListIteratorGlue : IteratorGlue
    {
        void add(Object o);
        bool hasPrevious();
        int nextIndex();
        Object previous();
        int previousIndex();
        void setValue(Object o);
    }

    public interface MapEntryGlue
    {
        Object getKey();
        Object getValue();
        Object setValue(Object newValue);
    }

    public interface MapGlue
    {
        void clear();

        bool containsKey(Object key);

        bool containsValue(Object valueToTest);

        SetGlue entrySet();

        Object getValue(Object key);

        bool isEmpty();
        SetGlue keySet();
        Object put(Object key, Object newValue);
        void putAll(MapGlue t);
        Object remove(Object key);
        int size();
        CollectionGlue values();
    }

    /// <summary>
    /// Named without the Glue suffix the other interfaces use, and redeclares add with the same
    /// signature as CollectionGlue.
    /// </summary>
    public interface Queue : CollectionGlue
    {
        bool add(Object e);
        bool offer(Object e);
        Object remove();
        Object poll();
        Object element();
        Object peek();
    }

    public interface SortedMapGlue : MapGlue
    {
        IComparer comparator();
        Object firstKey();
        /// <summary>
        /// The range views return SortedMapGlue, so a view can be narrowed again with another range
        /// call.
        /// </summary>
        SortedMapGlue headMap(Object toKey);
        Object lastKey();
        SortedMapGlue subMap(Object fromKey, Object toKey);
        SortedMapGlue tailMap(Object fromKey);
    }

    public interface SortedSetGlue : SetGlue, CollectionGlue
    {
        IComparer comparator();
        Object first();
        /// <summary>
        /// Set range views likewise return SortedSetGlue and can be chained.
        /// </summary>
        SortedSetGlue headSet(Object toElement);
        Object last();
        SortedSetGlue subSet(Object fromElement, Object toElement);
        SortedSetGlue tailSet(Object fromElement);
    }
}

using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.dotnetglue.java.util;
using System;
using System.Collections;
using System.Reflection;

namespace com.melsabex.isengard.messageprimitives
{
    /// <summary>
    /// An InterfaceDescriptor contains all of the pertinent information
    /// that describes an interface, as defined by a Class object.  It
    /// contains a sorted list of Method objects, with the set to be
    /// consistent on both sides of a method call.  The integer index
    /// of the method object in this sorted list can then be used to
    /// reduce message size sent while performing a method call.
    /// </summary>
    public class InterfaceDescriptor : IComparer
    {
        private MethodInfo[] fMethodList;
        private Type fClass;

        /// <summary>
        /// Build an interface descriptor from a class.
        /// </summary>
        /// <param name="clazz">the class that defines the interface</param>
        public InterfaceDescriptor(Type clazz)
        {
            fClass = clazz;
            // Sorted by name, then by parameter count and parameter type names, so both sides of a
            // call compute the same index.
            TreeSetGlue sortedMethodSet = new TreeSetGlue(this);
            MethodInfo[] methodList = clazz.GetMethods();
            IteratorGlue iter;
            int i;

            for (i = 0; i < methodList.Length; i++)
            {
                sortedMethodSet.add(methodList[i]);
            }

            // Sized to the raw count; if two methods compared equal the set would hold fewer and
            // the trailing slots would stay null.
            fMethodList = new MethodInfo[methodList.Length];
            iter = sortedMethodSet.iterator();
            i = 0;
            while (iter.hasNext())
            {
                fMethodList[i++] = (MethodInfo)iter.next();
            }
        }

        /// <summary>
        /// Search for the method in our descriptor and if it is found
        /// return the index.
        /// </summary>
        /// <returns>the index of the Method</returns>
        public virtual int getIndex(MethodInfo m)
        {
            for (int i = 0; i < fMethodList.Length; i++)
            {
                // Reference comparison, so m must be a MethodInfo from the same type's GetMethods.
                if (fMethodList[i] == m)
                    return i;
            }

            throw new MethodNotFoundError(m, fClass);
        }

        /// <summary>
        /// Get the method described by the inex.
        /// </summary>
        /// <param name="index">the index for the method in the method list</param>
        /// <returns>the Method object at the specified index</returns>
        public virtual MethodInfo getMethod(int index)
        {
            // An index outside the list throws IndexOutOfRangeException.
            return fMethodList[index];
        }

        /// <summary>
        /// comparison of METHOD names for the sorting of the methods.
        /// </summary>
        public virtual int Compare(System.Object o1, System.Object o2)
        {
            MethodInfo m1 = (MethodInfo)o1;
            MethodInfo m2 = (MethodInfo)o2;
            // Ordinal comparison keeps the order independent of culture.
            int result = string.CompareOrdinal(m1.Name, m2.Name);
            if (result != 0)
                return result;
            // Same name, so compare by parameter lists.
            Type[] l1 = MethodGlue.getParameterTypes(m1);
            Type[] l2 = MethodGlue.getParameterTypes(m2);
            if (l1.Length != l2.Length)
                return (l1.Length - l2.Length);
            for (int i = 0; i < l1.Length; ++i)
            {
                result = string.CompareOrdinal(l1[i].FullName, l2[i].FullName);
                if (result != 0)
                    return result;
            }
            return 0;
        }
    }
}

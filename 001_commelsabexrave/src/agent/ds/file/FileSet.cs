/*
 * Keeps AFileSpec entries in a LinkedHashSet and adds each only when it is not already contained.
 * getFileIterator iterates over the result of Clone() on that set rather than over the set itself.
 * It wraps that iterator in IteratorWrapper, which forwards hasNext, next and remove to it. The
 * copy constructor shares the source's set and logger instead of building a new set.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.rave.agent.config;
using com.melsabex.rave.agent.config.parser;
using com.melsabex.rave.agent.task;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.rave.agent.ds.file
{
    using AFileSpec = com.melsabex.rave.agent.ds.file.fileSpec.AFileSpec;
    public class FileSet
    {
        /*Java:protected */
        protected internal IModuleFeedbackChannel fLogger;
        private LinkedHashSet fFileSet;
        public FileSet(IModuleFeedbackChannel logger)
        {
            fLogger = logger;
            fFileSet = new LinkedHashSet();
        }
        /// <summary>
        /// Afterwards both instances refer to the same set object, so files added or removed
        /// through either one are seen by both.
        /// </summary>
        public FileSet(FileSet fileSetToClone)
        {
            fLogger = fileSetToClone.fLogger;
            fFileSet = fileSetToClone.fFileSet;
        }

        /*Java:private static class */
        private class IteratorWrapper : IteratorGlue
        {
            /// <summary>
            /// IteratorWrapper holds the enclosing FileSet but works only through the iterator it
            /// wraps.
            /// </summary>
            private void InitBlock(FileSet enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public FileSet Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            private FileSet enclosingInstance;
            private IteratorGlue fIterator;

            public IteratorWrapper(FileSet enclosingInstance, IteratorGlue iterator)
            {
                InitBlock(enclosingInstance);
                fIterator = iterator;
            }
            public /*Java:public */virtual bool hasNext()
            {
                return fIterator.hasNext();
            }

            public /*Java:public */virtual System.Object next()
            {
                return fIterator.next();
            }

            /// <summary>
            /// remove goes to the iterator obtained from the cloned set, not to fFileSet directly.
            /// </summary>
            public /*Java:public */virtual void remove()
            {
                fIterator.remove();
            }
        }
        public /*Java:public */virtual IteratorGlue getFileIterator()
        {
            SetGlue clonedSet = (SetGlue)fFileSet.Clone();
            return new IteratorWrapper(this, clonedSet.iterator());
        }
        public /*Java:public */virtual void addFile(AFileSpec fileS)
        {
            if (!fFileSet.contains(fileS))
            {
                fFileSet.add(fileS);
            }
        }

        public /*Java:public */virtual bool removeFile(AFileSpec fileS)
        {
            return fFileSet.remove(fileS);
        }

        public /*Java:public */virtual bool contains(AFileSpec fileS)
        {
            return fFileSet.contains(fileS);
        }

        public /*Java:public */virtual int size()
        {
            return fFileSet.size();
        }

        /// <summary>
        /// The other FileSet's private set is read directly, and all of its entries are added to
        /// this one.
        /// </summary>
        public /*Java:public */virtual void addAll(FileSet newFileSet)
        {
            fFileSet.addAll(newFileSet.fFileSet);
        }

        public /*Java:public */virtual System.Object[] toArray(System.Object[] a)
        {
            return fFileSet.toArray(a);
        }

        public /*Java:public */virtual System.Object[] toArray()
        {
            return fFileSet.toArray();
        }
    }
}

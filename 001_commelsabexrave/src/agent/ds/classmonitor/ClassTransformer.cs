/*
 * Queues each class reported by the class-load callback and lets consumers take them one at a
 * time. transform never changes a class: it returns the buffer it was given. It adds a container
 * only while enabled, and only for named classes whose loader differs from this type's own.
 * getNextClass peeks at or removes the next entry, while processNextClass removes one entry and
 * queues the processor's replacement at the tail. disable stops intake permanently and empties the
 * queue.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.rave.agent.ds.classmonitor
{
    /// <summary> 
    /// Queues the classes reported by the class load callback.
    /// </summary>
    public sealed class ClassTransformer
    {


        /// <summary>
        /// Created eagerly behind a private constructor, so every caller, the wrapper included,
        /// shares this one queue.
        /// </summary>
        private static readonly ClassTransformer transformerInternal = new ClassTransformer();

        internal static readonly ClassInfoContainer BOGUS_CLASS_INFO;

        private LinkedQueue classesList = new LinkedQueue();

        /// <summary>
        /// Volatile so that a disable is seen by callback threads; only disable assigns it.
        /// </summary>
        private volatile bool enabled = true;

        private ClassTransformer()
        {
        }

        /// <summary> Returns the transformer singleton. </summary>
        public static ClassTransformer getTransformer()
        {
            return transformerInternal;
        }

        public void disable()
        {
            enabled = false;

            // empty queue if filled.
            Object obj;
            // A zero-timeout poll returns null once the queue is empty, which ends the drain.
            while ((obj = classesList.poll(0)) != null)
            {
            }

        }

        /// <summary> The ClassFileTransformer callback.
        /// </summary>
        public sbyte[] transform(bool classLoaderIsAvailable, ClassLoaderGlue loader, String className, 
            Type classBeingRedefined, ProtectionDomainGlue protectionDomain, sbyte[] classfileBuffer)
        {
            // Unnamed classes are skipped, as are classes whose loader is the one that loaded this
            // type.
            if (ClassGlue.getClassLoader(typeof(ClassTransformer)) != loader && className != null && enabled)
            {

                String realClassName = className;
                // The buffer reference is queued as it is: uncompressed and with no assembly path.
                classesList.offer(new ClassInfoContainer(loader, realClassName, classfileBuffer, false), 0);
            }
            
            return classfileBuffer;
            
        }

        /// <summary> @param keep - if this value is true, the return value stays in the list
        /// for future use. If it is false, the returned ClassInfoContainer is removed from the list.
        /// 
        /// </summary>
        /// <returns> ClassInfoContainer the next class on the list
        /// </returns>

        public ClassInfoContainer getNextClass(bool keep)
        {
            if (keep)
            {
                return (ClassInfoContainer)(classesList.peek());
            }
            else
            {
                return (ClassInfoContainer)(classesList.poll(0));
            }
        }

        /// <summary>
        /// Returns true when an entry was taken, even if processEntry returned null and the entry
        /// was dropped. The replacement lands behind any entries queued in the meantime. Interrupts
        /// are reported to the processor and rethrown; if the put fails, the original entry is
        /// already gone.
        /// </summary>
        public bool processNextClass(IInfoContainerProcessor processor)
        {
            ClassInfoContainer original = null;
            try
            {
                original = (ClassInfoContainer)(classesList.poll(0));
            }
            catch (System.Threading.ThreadInterruptedException e)
            {
                processor.onGetEntryException(e);
                throw e; /* Rethrow */
            }
            if (original != null)
            {
                ClassInfoContainer reformattedClass = processor.processEntry(original);
                if (reformattedClass != null)
                {
                    try
                    {
                        classesList.offer(reformattedClass, 0);
                    }
                    catch (System.Threading.ThreadInterruptedException e)
                    {
                        processor.onPutEntryException(reformattedClass.getClassName(), e);
                        throw e; /* Rethrow */
                    }
                }
            }
            return (original != null);
        }

        /// <summary>
        /// processEntry returns the replacement entry, or null to drop it; the other two methods
        /// are told about interrupted gets and puts.
        /// </summary>
        public interface IInfoContainerProcessor
        {
            ClassInfoContainer processEntry(ClassInfoContainer entry);
            void onGetEntryException(Exception e);
            void onPutEntryException(String entryName, Exception e);
        }

        static ClassTransformer()
        {
            // Builds an entry with no loader, name or bytes that is not compressed, then looks up
            // two classes by name, ignoring any failure.
            BOGUS_CLASS_INFO = new ClassInfoContainer((ClassLoaderGlue) null, (String) null, (sbyte[]) null, false);

            try
            {
                ClassGlue.forName("com.wily.rave.agent.ds.classmonitor.ClassInfoContainer");
                ClassGlue.forName("com.wily.EDU.oswego.cs.dl.util.concurrent.LinkedQueue");
            }
            catch (Exception)
            {
            }
        }
    }
}

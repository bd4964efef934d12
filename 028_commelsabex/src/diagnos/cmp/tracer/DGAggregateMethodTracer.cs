/*
 * Gathers several method tracers for one method into an aggregate, so that one mutation can
 * install them together. addTracer stores each tracer in insertion order, keeps the latest
 * tracer's instrumentation class as the loading class and sets blame flags. newMutation then asks
 * the mutator for a constructor or ordinary aggregate mutation, passing this object and the
 * loading class. logAggregateMethodTracer reports the group afterwards. The parameter string and
 * the log output both list tracers by ascending tracer ordering, not by insertion order.
 */
using System;
using com.melsabex.util;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives;
using System.Text;

namespace com.melsabex.diagnos.cmp.tracer {
    public class DGAggregateMethodTracer {
        /// <summary>
        /// A single do-nothing mutation shared by every instance.
        /// </summary>
        private static readonly IMutation kEmptyMutation = new AnonymousClassIMutation();
        /// <summary>
        /// Set by addTracer. Each tracer sets at most one of these three flags, tested in the order
        /// new, declared old, maybe old, so a tracer that reports several kinds counts only as the
        /// first.
        /// </summary>
        private bool containsNewBlame = false;
        private bool containsDeclaredOldBlame = false;
        private bool containsMaybeOldBlame = false;
        /// <summary>
        /// Holds MethodTracer objects in the order added. The sorted views below copy from this
        /// list and never reorder it.
        /// </summary>
        private ListGlue fIndividualTracers;

        private IClassName fTracerLoadingClass;

        public DGAggregateMethodTracer()
            : base() {
            fIndividualTracers = new ArrayListGlue();
        }

        /// <summary>
        /// Overwritten on every add, so the aggregate carries the instrumentation class of
        /// whichever tracer came last. It is null before any add.
        /// </summary>
        private void setTracerLoadingClass(IClassName tracerLoadingClass) {
            fTracerLoadingClass = tracerLoadingClass;
        }

        protected internal virtual IClassName getTracerLoadingClass() {
            return fTracerLoadingClass;
        }

        /// <summary>
        /// newMutation passes on whatever loading class the latest call here stored, or null if no
        /// tracer was added.
        /// </summary>
        public virtual void addTracer(MethodTracer tracer) {
            fIndividualTracers.add(tracer);
            Assertion.melsabexAssert(false);
            setTracerLoadingClass(tracer.getInstrumentationClass());
            if (tracer.isNewBlame()) {
                containsNewBlame = true;
            } else if (tracer.isDeclaredOldBlame()) {
                containsDeclaredOldBlame = true;
            } else if (tracer.isMaybeOldBlame()) {
                containsMaybeOldBlame = true;
            }
        }

        public virtual IMutation newMutation(IMethodMutator mutator, IModeledMethod method) {
            Assertion.melsabexAssert(false);
            Assertion.melsabexAssert(false);
            // Constructors get a separate mutation kind, and all other methods take the general
            // aggregate path.
            if (method.isInstanceConstructor()) {
                return mutator.newAggregateConstructorMethodTracerMutation(method, this, getTracerLoadingClass());
            }
            return mutator.newAggregateMethodTracerMutation(method, this, getTracerLoadingClass());
        }


        /// <summary>
        /// Builds a comma-led list of factory class and parameter pairs, one pair per tracer,
        /// sorted by ordering. Example: tracer A (ordering 5, params p) and tracer B (ordering 2,
        /// params q) give ",B-name,q,A-name,p", where each name is the reflection-friendly
        /// qualified name of the tracer class. With no tracers the result is empty.
        /// </summary>
        public virtual string getTracerParameter() {
            Assertion.melsabexAssert(false);
            // Copies ordering, class and parameters into TracerInfo objects, so sorting leaves
            // fIndividualTracers untouched.
            ArrayListGlue sortedTracerList = new ArrayListGlue(fIndividualTracers.size());
            for (int i = 0; i < fIndividualTracers.size(); i++) {
                MethodTracer tr = (MethodTracer)fIndividualTracers.getValue(i);
                sortedTracerList.add(new TracerInfo(tr.getTracerOrdering(), tr.getTracerClass(), tr.getTracerParameters()));
            }
            CollectionsGlue.sort(sortedTracerList);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sortedTracerList.size(); i++) {
                TracerInfo t = (TracerInfo)sortedTracerList.getValue(i);
                // The separator goes before every element, so a non-empty result always starts
                // with a comma.
                sb.Append(",");
                sb.Append(t.getFactoryClass().getReflectionFriendlyQualifiedNameString());
                sb.Append(",");
                sb.Append(t.getTracerParameters());
            }
            return sb.ToString();
        }

        private int getTracerCount() {
            return fIndividualTracers.size();
        }

        /// <summary>
        /// Wraps each tracer so it can be sorted by tracer ordering, then returns an iterator over
        /// the sorted copy.
        /// </summary>
        private IteratorGlue getSortedLogMethodTracerIterator() {
            // Create a new container with all the log information.
            ArrayListGlue sortedTracerLogList = new ArrayListGlue(fIndividualTracers.size());
            for (int i = 0; i < fIndividualTracers.size(); i++) {
                MethodTracer tr = (MethodTracer)fIndividualTracers.getValue(i);
                sortedTracerLogList.add(new TracerLogInfo(tr));
            }
            CollectionsGlue.sort(sortedTracerLogList);
            return sortedTracerLogList.iterator();
        }

        private IteratorGlue getDGMethodTracerIterator() {
            return fIndividualTracers.iterator();
        }

        /// <summary>
        /// Uses the verbose per-tracer lines only when the group mixes a new-blame tracer with a
        /// declared or maybe old-blame one. Otherwise each tracer, in ascending ordering, goes to
        /// logMethodTracer with 0 as the second argument.
        /// </summary>
        public virtual void logAggregateMethodTracer(ICompilerLog log, IModeledMethod m) {
            if (containsNewBlame) {
                if (containsDeclaredOldBlame || containsMaybeOldBlame) {
                    logDetailedAggregateMethodTracer(log, m);
                    return;
                }
            }

            IteratorGlue it = getSortedLogMethodTracerIterator();
            while (it.hasNext()) {
                TracerLogInfo tli = (TracerLogInfo)it.next();
                log.ICompilerLog_logMethodTracer(m, 0, tli.t);
            }
        }

        private void logDetailedAggregateMethodTracer(ICompilerLog log, IModeledMethod m) {
            // A null method is tolerated here, and the placeholder name is used instead.
            string methodName = "<Unknown>";
            if (m != null) {
                methodName = m.getMethodName().getNameString();
            }
            // Pads the name through staticPadPostfix with width 35, then indents it by eight
            // spaces, so the verbose lines line up.
            methodName = "        " + DGCompilerLog.staticPadPostfix(methodName, 35);

            IteratorGlue it = getSortedLogMethodTracerIterator();
            while (it.hasNext()) {
                TracerLogInfo tli = (TracerLogInfo)it.next();
                log.ICompilerLog_logMessage(tli.getVerboseLog(methodName));
            }
        }

        /// <summary>
        /// Mutation whose mutate does nothing. It backs kEmptyMutation.
        /// </summary>
        public class AnonymousClassIMutation : IMutation {
            public virtual void mutate() {
            }
        }

        /// <summary>
        /// Sort key holding a tracer's ordering, class and parameter string. CompareTo puts lower
        /// ordering values first.
        /// </summary>
        private sealed class TracerInfo : IComparable {
            private int fOrdering;
            private IClassName fFactoryClass;
            private string fTracerParameters;

            public TracerInfo(int ordering, IClassName factoryClass, string tracerParameters) {
                fOrdering = ordering;
                fFactoryClass = factoryClass;
                fTracerParameters = tracerParameters;
            }

            public IClassName getFactoryClass() {
                return fFactoryClass;
            }


            public string getTracerParameters() {
                return fTracerParameters;
            }

            public int CompareTo(object o) {
                TracerInfo ti = (TracerInfo)o;
                return fOrdering - ti.fOrdering;
            }
        }

        /// <summary>
        /// Keeps the tracer itself, so logging can still read its class, ordering, file and line
        /// after sorting by ascending ordering.
        /// </summary>
        private sealed class TracerLogInfo : IComparable {
            internal MethodTracer t;

            public TracerLogInfo(MethodTracer tracer) {
                t = tracer;
            }

            public int CompareTo(object o) {
                TracerLogInfo tl = (TracerLogInfo)o;
                return (t.getTracerOrdering() - tl.t.getTracerOrdering());
            }

            /// <summary>
            /// Produces one line: the padded method name, then the tracer class, ordering, file and
            /// line, as in "&lt;name&gt; inserted method tracer object allocation: &lt;class&gt;;
            /// tracer order: &lt;n&gt;; file: &lt;f&gt;; line: &lt;l&gt;".
            /// </summary>
            public string getVerboseLog(string methodName) {
                MelsabexStringBuilder log = new MelsabexStringBuilder();
                log.append(methodName);
                log.append(" inserted method tracer object allocation: ").append(t.getTracerClass().getContainerAndPackageAndNameString()).append("; tracer order: ").append(t.getTracerOrdering()).append("; file: ").append(t.getFileName()).append("; line: ").append(t.getLine());
                return log.ToString();
            }
        }
    }
}

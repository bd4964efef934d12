/*
 * Matches traces in which some component carries error or exception text that fits a glob pattern.
 * passesFilter first rejects traces whose Trace Type is set to anything other than Normal. It then
 * walks the component tree with an explicit stack and stops at the first match. The tail-parameter
 * check applies the same pattern to a set of error strings stored in a parameter map.
 */
using System;

using Object = System.Object;
using Glob = com.melsabex.util.Glob;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// Filters transactions based on whether they have an error or not. Uses a Java Glob object.
    /// </summary>
    /// <seealso cref="ITransactionTraceFilter">
    /// </seealso>
    public class ErrorTransactionTraceFilter : ATransactionTraceFilter, ITailParameterTransactionTraceFilter
    {
        private const long serialVersionUID = 4840499195319145419L;

        private Glob errorStringToMatch;

        /// <summary>
        /// Leaves the pattern null; readInternal must set it before matching, describing, hashing
        /// or writing, all of which dereference it.
        /// </summary>
        public ErrorTransactionTraceFilter()
        {
            errorStringToMatch = null;
        }

        public ErrorTransactionTraceFilter(String toMatch)
        {
            errorStringToMatch = new Glob(toMatch);
        }

        public virtual String getFilterSpecification()
        {
            return (errorStringToMatch.getPattern());
        }

        /// <summary>
        /// A missing Trace Type counts as Normal, so untyped traces are still searched.
        /// </summary>
        public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
        {
            var traceType = root.getParameterValue("Trace Type");
            if (traceType != null && !traceType.Equals("Normal")) {
              return false;
            }
            // An ArrayList used as a stack avoids recursion. Children are pushed in order and
            // popped last-first, which changes only the visit order, not the result, since any
            // match ends the search.
            var componentStack = new ArrayListGlue();
            componentStack.add(root);
            while (!componentStack.isEmpty())
            {
                var component = (TransactionComponentData)componentStack.remove(componentStack.size() - 1);
                // Error Message takes precedence: Exception is tested only when no Error Message
                // is present, so a component with both is judged on Error Message alone.
                var error = component.getParameterValue("Error Message");
                if (error == null)
                {
                    error = component.getParameterValue("Exception");
                }
                if (error != null && errorStringToMatch.matches(error))
                {
                    return true;
                }
                for (int childIndex = 0; childIndex < component.getCalledComponentCount(); ++childIndex)
                {
                    componentStack.add(component.getCalledComponent(childIndex));
                }
            }
            return false;
        }

        public override bool shouldCollect(MapGlue parameters)
        {
            // Filtering by subelement 
            return true;
        }

        public static int getFilterType()
        {
            return 4;
        }

        public override int ITransactionTraceFilter_getFilterType()
        {
            return getFilterType();
        }

        public override String ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
        {
            return ("Errors matching " + getFilterSpecification());
        }

        /// <summary>
        /// Static factory: builds an empty filter and fills its pattern from the stream.
        /// </summary>
        public static ErrorTransactionTraceFilter read(DataInputGlue @in)
        {
            ErrorTransactionTraceFilter aErrorTransactionTraceFilter = new ErrorTransactionTraceFilter();
            aErrorTransactionTraceFilter.readInternal(@in);
            return (aErrorTransactionTraceFilter);
        }

        public override int GetHashCode()
        {
            return (errorStringToMatch.GetHashCode());
        }

        public override bool Equals(Object obj)
        {
            if ((obj != null) && (obj is ErrorTransactionTraceFilter))
            {
                ErrorTransactionTraceFilter otherFilter = (ErrorTransactionTraceFilter)obj;
                return (errorStringToMatch.Equals(otherFilter.errorStringToMatch));
            }
            return (false);
        }

        public override void ITransactionTraceFilter_write(DataOutputGlue @out)
        {
            writeInternal(@out);
        }
        public override void writeExternal(ObjectOutputGlue @out)
        {
            writeInternal(@out);
        }

        public override void readExternal(ObjectInputGlue @in)
        {
            readInternal(@in);
        }

        /// <summary>
        /// The wire form is the pattern text as one writeUTF string; readInternal rebuilds a new
        /// Glob from it.
        /// </summary>
        public virtual void writeInternal(DataOutputGlue @out)
        {
            @out.writeUTF(errorStringToMatch.getPattern());
        }

        protected internal virtual void readInternal(DataInputGlue @in)
        {
            errorStringToMatch = new Glob(@in.readUTF());
        }

        public override String ToString()
        {
            return ("[errorFilter = " + getFilterSpecification() + "]");
        }

        public override String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
        {
            return ("with errors matching " + getFilterSpecification());
        }

        public override String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, System.Globalization.CultureInfo locale)
        {
            return ("with errors matching " + getFilterSpecification());
        }

        public override bool isHeadFilter()
        {
            return false;
        }

        /// <summary>
        /// Looks up a HashSetGlue under the error filter key. A missing set means no match, entries
        /// that are not strings are skipped, and the first string the pattern matches returns true.
        /// The cast throws if that key holds another type.
        /// </summary>
        public virtual bool ITailParameterTransactionTraceFilter_passesFilter(MapGlue parameters)
        {
            HashSetGlue set = (HashSetGlue)parameters.getValue("introscope.transactiontrace.errorfilter.key");
            if (set != null)
            {
                IteratorGlue itter = set.iterator();
                while (itter.hasNext())
                {
                    Object tc = itter.next();
                    if (tc is string)
                    {
                        string error = (string)tc;
                        if (errorStringToMatch.matches(error))
                        {
                            return (true);
                        }
                    }
                }
            }
            return (false);
        }

    }
}

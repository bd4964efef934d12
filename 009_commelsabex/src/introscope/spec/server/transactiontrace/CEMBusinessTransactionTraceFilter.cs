/*
 * Decides whether a transaction trace passes a filter keyed on a business transaction name, and
 * pairs traces through a GUID carried in the CorGUID parameter. A trace passes when the name
 * matches, or the force flag is "true", on the root or on the first two levels of its first-child
 * chain. Its GUID is then recorded in a static set of 32 bucketed linked lists shared by all
 * instances. A later leaf trace whose GUID is in that set also passes, consumes the GUID and is
 * marked Normal. After any pass, fFilterPassed makes shouldCollect accept every parameter map.
 */
using System;
using System.Collections.Generic;

using Object = System.Object;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using HashMap = com.melsabex.dotnetglue.java.util.HashMapGlue;
using LinkedList = com.melsabex.dotnetglue.java.util.LinkedListGlue;
using Map = com.melsabex.dotnetglue.java.util.MapGlue;
using Assertion = com.melsabex.wilyassert.Assertion;
using System.Globalization;
using com.melsabex.introscope.api;
using System.Diagnostics;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// The Cemdrill filter collects transactions that match
    /// Cemdrill parameters.
    /// </summary>
    public class CEMBusinessTransactionTraceFilter : ATransactionTraceFilter, IFailFastTransactionTraceFilter
    {
        private const long serialVersionUID = 4701750805504271919L;
        // DO NOT CHANGE THIS VALUE, IF YOU DO, YOUR BREAK OVER-THE-WIRE COMPATIBILITY WITH
        // OLDER AGENTS
        private const string kGuidKey = "CorGUID";
        /// <summary>
        /// Per-bucket cap: since cleanGUIDMap trims after each add, each bucket holds at most 1000
        /// GUIDs, so the 32 buckets hold at most 32000.
        /// </summary>
        private const int kGuidMapMaximumSize = 1000;
        // just a private scheme... Note that kGuidSetSize must be greater that zero and a power of 2
        private const int kGUIDSetSize = 32;
        /// <summary>
        /// Returned by getHashCode for a null GUID; a real bucket index is always 0 to 31, so -1
        /// can never collide with one.
        /// </summary>
        private const int kInvalidHashCode = -1;
        private string fBusinessTransactionName;
        /// <summary>
        /// Once this filter passes a trace, its shouldCollect returns true. It is never reset in
        /// this class.
        /// </summary>
        private volatile bool fFilterPassed = false;

        /// <summary>
        /// Static, so GUIDs recorded by one filter instance can admit traces seen by another. Each
        /// access to a bucket in this class happens while holding that bucket's own lock.
        /// </summary>
        private static LinkedList[] brtaGUIDArray;
        static CEMBusinessTransactionTraceFilter()
        {
            brtaGUIDArray = new LinkedList[kGUIDSetSize];
            for (int i = 0; i < kGUIDSetSize; ++i)
            {
                brtaGUIDArray[i] = new LinkedList();
            }
        }

        public CEMBusinessTransactionTraceFilter(string businessTransactionName) : this()
        {
            fBusinessTransactionName = businessTransactionName;
        }

        public CEMBusinessTransactionTraceFilter()
        {
        }

        public override bool shouldCollect(Map parameters)
        {
            // The force flag must be exactly the string "true"; any other value, including null,
            // does not force collection. A force flag or an earlier pass returns true before the
            // name is compared.
            return ("true".Equals(parameters.getValue("CEM Force Trace")))
                || fFilterPassed
                || shouldCollectTT(parameters);
        }

        /// <summary>
        /// Requires fBusinessTransactionName to be non-null, as set by the string constructor or
        /// readInternal; the name is compared case-sensitively with the "CEM Business Transaction"
        /// value.
        /// </summary>
        private bool shouldCollectTT(Map parameters)
        {
            return ("true".Equals(parameters.getValue("CEM Force Trace")) || fBusinessTransactionName.Equals(parameters.getValue("CEM Business Transaction")));
        }

        /// <summary>
        /// Null-safe wrapper that applies shouldCollectTT to one node's parameters.
        /// </summary>
        private bool cemTransactionMatches(TransactionComponentData data)
        {

            if (data == null)
            {
                return false;
            }

            Map parameters = data.getParameters();

            if (shouldCollectTT(parameters))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Consumes the GUID on a match: after the check under the lock, removeGUIDFromMap takes
        /// the lock again and removes it, so a recorded GUID is taken out once a trace has matched
        /// it.
        /// </summary>
        private bool shouldCollectBrta(Map parameters)
        {
            string guidKey = (string)(parameters.getValue(kGuidKey));
            if (guidKey != null)
            {
                // Here the lookup holds the bucket lock, as adds and removes do.
                int hashCode = getHashCode(guidKey);
                if (hashCode != kInvalidHashCode)
                {
                    LinkedList guidSet = brtaGUIDArray[hashCode];
                    bool contains;
                    lock (guidSet)
                    {
                        contains = guidSet.contains(guidKey);
                    }
                    if (contains)
                    {
                        removeGUIDFromMap(guidKey);
                        return true;
                    }
                }
            }
            return false;
        }

        private bool brtaTransactionMatches(TransactionComponentData data)
        {

            if (data == null)
            {
                return false;
            }
            if (data.getSubNodeCount() > 0)
            {
                // brta must be a leaf node.
                return false;
            }

            Map parameters = data.getParameters();

            if (shouldCollectBrta(parameters))
            {
                return (true);
            }
            return false;
        }

        // we were not able to match any components, so we 
        // add the BRTA so that the next tt with the same
        // GUID can get it. I do this instead of adding the
        // parameters into the TT's parameters because I don't want
        // to lose the two different transaction trace types, and
        // the trace reporter for the TT node relies on parameters
        // to classify its type.
        private void addGUIDMap(TransactionComponentData root)
        {
            // Looks for CorGUID on the root, then on its first child, then on that child's first
            // child, and records only the first one found. If none of them has a GUID, or the root
            // has no first child, nothing is recorded.
            Map parameters = root.getParameters();
            string guidKey = (string)(parameters.getValue(kGuidKey));
            int hashCode = getHashCode(guidKey);
            if (hashCode != kInvalidHashCode)
            {
                lock (brtaGUIDArray[hashCode])
                {
                    LinkedList guidSet = brtaGUIDArray[hashCode];
                    guidSet.add(guidKey);
                    // cleanGUIDMap takes no lock of its own, so every call to it here is made
                    // while this bucket's lock is held.
                    cleanGUIDMap(getHashCode(guidKey));
                }
            }
            else
            {
                // try head parameters
                TransactionComponentData c0 = null;
                if (root.getSubNodeCount() > 0)
                {
                    c0 = root.getCalledComponent(0);
                }
                if (c0 != null)
                {
                    parameters = c0.getParameters();
                    guidKey = (string)(parameters.getValue(kGuidKey));
                    hashCode = getHashCode(guidKey);
                    if (hashCode != kInvalidHashCode)
                    {
                        lock (brtaGUIDArray[hashCode])
                        {
                            LinkedList guidSet = brtaGUIDArray[hashCode];
                            guidSet.add(guidKey);
                            cleanGUIDMap(hashCode);
                        }
                        return;
                    }
                }
                else
                {
                    return;
                }

                TransactionComponentData c1 = null;
                // Reached only when the first child exists but carries no GUID.
                if (c0.getSubNodeCount() > 0)
                {
                    c1 = c0.getCalledComponent(0);
                }
                if (c1 != null)
                {
                    parameters = c1.getParameters();
                    guidKey = (string)(parameters.getValue(kGuidKey));
                    hashCode = getHashCode(guidKey);
                    if (hashCode != kInvalidHashCode)
                    {
                        lock (brtaGUIDArray[hashCode])
                        {
                            LinkedList guidSet = brtaGUIDArray[hashCode];
                            guidSet.add(guidKey);
                            cleanGUIDMap(hashCode);
                        }
                    }
                }
            }
        }

        private void removeGUIDFromMap(string guidKey)
        {
            int hashCode = getHashCode(guidKey);
            if (hashCode != kInvalidHashCode)
            {
                lock (brtaGUIDArray[hashCode])
                {
                    LinkedList guidSet = brtaGUIDArray[hashCode];
                    guidSet.remove(guidKey);
                }
            }
        }

        /// <summary>
        /// When an add has taken the bucket over kGuidMapMaximumSize, removes the entry at the head
        /// of its list. One removal is enough because each add grows the bucket by one.
        /// </summary>
        private void cleanGUIDMap(int hashCode)
        {
            if (hashCode != kInvalidHashCode)
            {
                LinkedList guidSet = brtaGUIDArray[hashCode];
                if (guidSet.size() > kGuidMapMaximumSize)
                {
                    IteratorGlue itter = guidSet.iterator();
                    Object head = itter.next();
                    guidSet.remove(head);
                }
            }
        }

        /// <summary>
        /// Masks the hash with kGUIDSetSize - 1, which acts as a modulus only because the size is a
        /// power of 2. For example, a hash of 70 gives 70 &amp; 31 = 6 and a hash of -5 gives 27,
        /// so the result is always 0 to 31.
        /// </summary>
        private int getHashCode(string guidKey)
        {
            if (guidKey == null)
            {
                return kInvalidHashCode;
            }
            else
            {
                int hc = guidKey.GetHashCode();
                return (hc) & (kGUIDSetSize - 1);
            }
        }

        /// <summary>
        /// Tests the same three nodes addGUIDMap searches, root first, and records the GUID on any
        /// match. A name match and a force flag both count as a match here.
        /// </summary>
        private bool cemPassesFilter(TransactionComponentData root)
        {
            if (cemTransactionMatches(root))
            {
                addGUIDMap(root);
                return true;
            }

            // look for head parameters

            // get the first child
            TransactionComponentData c0 = null;
            if (root.getSubNodeCount() > 0)
            {
                c0 = root.getCalledComponent(0);
            }
            if (c0 == null)
            {
                return false;
            }

            // match it
            if (c0 != null && cemTransactionMatches(c0))
            {
                addGUIDMap(root);
                return true;
            }

            // get the second child
            TransactionComponentData c1 = null;
            if (c0 != null && c0.getSubNodeCount() > 0)
            {
                c1 = c0.getCalledComponent(0);
            }
            if (c1 == null)
            {
                return false;
            }

            // match it
            if (c1 != null && cemTransactionMatches(c1))
            {
                addGUIDMap(root);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The name test runs first, so a trace that matches by name records its GUID and never
        /// tests or consumes the shared set. A trace that passes either way sets fFilterPassed.
        /// </summary>
        public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
        {
            if (root == null)
            {
                return false;
            }

            if (cemPassesFilter(root))
            {
                if (!fFilterPassed)
                {
                    fFilterPassed = true;
                }
                return true;
            }

            if (brtaTransactionMatches(root))
            {
                setTraceTypeToNormal(root);
                if (!fFilterPassed)
                {
                    fFilterPassed = true;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills in "Normal" only when the trace has no Trace Type, so an existing type is kept.
        /// </summary>
        private void setTraceTypeToNormal(TransactionComponentData root)
        {
            if (root.getParameterValue("Trace Type") == null)
            {
                root.setParameterValue("Trace Type", "Normal");
            }
        }

        public static int getFilterType()
        {
            return 9;
        }

        public override int ITransactionTraceFilter_getFilterType()
        {
            return getFilterType();
        }

        public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
        {
            // Inserts the status message into a generic description template, so both texts show
            // the same name and operator.
            return localizer.IStringLocalizer_getFormattedLocalizedString("Transaction_Trace_Generic_Filter_Description_Message", ITransactionTraceFilter_getLocalizedStatusMessage(localizer));

        }

        /// <summary>
        /// Returns a new instance read from the stream; the instance it is called on is left
        /// unchanged.
        /// </summary>
        public virtual CEMBusinessTransactionTraceFilter read(DataInputGlue @in)
        {
            CEMBusinessTransactionTraceFilter aCEMBusinessTransactionTraceFilter = new CEMBusinessTransactionTraceFilter();
            aCEMBusinessTransactionTraceFilter.readInternal(@in);
            return (aCEMBusinessTransactionTraceFilter);
        }

        public virtual string getBusinessTransactionName()
        {
            return (fBusinessTransactionName);
        }

        /// <summary>
        /// Equality and hashing use only the business transaction name, which is all that is
        /// serialized; both need that name to be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return (fBusinessTransactionName.GetHashCode());
        }

        public override bool Equals(Object obj)
        {
            if (obj is CEMBusinessTransactionTraceFilter)
            {
                CEMBusinessTransactionTraceFilter other = (CEMBusinessTransactionTraceFilter)obj;
                return (fBusinessTransactionName.Equals(other.fBusinessTransactionName));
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
        /// The wire form is the name alone, as one writeUTF string that readInternal reads back.
        /// Neither the GUID set nor fFilterPassed is carried.
        /// </summary>
        public virtual void writeInternal(DataOutputGlue @out)
        {
            @out.writeUTF(fBusinessTransactionName);
        }

        private void readInternal(DataInputGlue @in)
        {
            fBusinessTransactionName = @in.readUTF();
        }

        public override string ToString()
        {
            return ("[businesstransactionname = " + fBusinessTransactionName + "]");
        }

        public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
        {
            string parameterKey = "CEM Business Transaction";
            // A null name is shown as an empty string; the key, the localized equals operator and
            // the value fill the three slots of the status template.
            string parameterValue = (fBusinessTransactionName == null) ? "" : fBusinessTransactionName;
            string parameterOperator = localizer.IStringLocalizer_getLocalizedString("Transaction_Trace_Parameter_Operator_Equals_Text");

            string parameterString = localizer.IStringLocalizer_getFormattedLocalizedString("Transaction_Trace_Status_Bar_Parameter_Filter_Message", new string[] { parameterKey, parameterOperator, parameterValue });

            return parameterString;
        }

        /// <summary>
        /// Same as the overload above, but both localized strings are resolved for the given
        /// culture.
        /// </summary>
        public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, CultureInfo locale)
        {
            string parameterKey = "CEM Business Transaction";
            string parameterValue = (fBusinessTransactionName == null) ? "" : fBusinessTransactionName;
            string parameterOperator = localizer.IStringLocalizer_getLocalizedString(locale, "Transaction_Trace_Parameter_Operator_Equals_Text");

            string parameterString = localizer.IStringLocalizer_getFormattedLocalizedString(locale, "Transaction_Trace_Status_Bar_Parameter_Filter_Message", new string[] { parameterKey, parameterOperator, parameterValue });

            return parameterString;
        }

        public override bool isHeadFilter()
        {
            return true;
        }

        /// <summary>
        /// Maps shouldCollect onto the BooleanGlue constants, so the head decision follows the same
        /// force, pass and name checks.
        /// </summary>
        public virtual BooleanGlue shouldCollectHead(MapGlue parameters)
        {
            if (shouldCollect(parameters) == false)
            {
                return BooleanGlue.kFalse;
            }
            return BooleanGlue.kTrue;
        }

        public virtual bool shouldCollectFinal()
        {
            return false;
        }

    }
}

using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.filter
{



    /// <summary>
    /// This class computes the encoding mask to translate filters I.e. takes a filter 
    /// and based on the concrete type, computes the encoding for it. The encoding 
    /// is defined in filter helper and will be used to compare the encodings vs the masks that
    /// are set in the blame.
    /// </summary>
    public class FilterEncodeHelper
    {

        /// <summary>
        /// CEMB bit is set to 2
        /// </summary>
        public const long sCEMBTFilterEnablerBit = 2;

        /// <summary>
        /// Servlet filter bit is set to 4
        /// </summary>
        public const long sServletFilterEnablerBit = 4;

        /// <summary>
        /// SOA filter bit is set to 8
        /// </summary>
        public const long sSoaFilterEnablerBit = 8;

        /// <summary>
        /// Webmethods Filter bit is set to 16
        /// </summary>
        public const long sWebmethodsFilterEnablerBit = 16;

        /// <summary>
        /// Sysview Filter bit is set to 32
        /// </summary>
        public const long sSysviewFilterEnablerBit = 32;

        /// <summary>
        /// Telco filter bit is set to 64
        /// </summary>
        public const long sTelcoFilterEnablerBit = 64;

        /// <summary>
        /// Tibco filter bit is set to 8
        /// </summary>
        public static readonly long sTibcoFilterEnablerBit = 8;

        /// <summary>
        /// Tail filter bit is set to 128
        /// </summary>
        public const long sTailFilter = 128;

        /// <summary>
        /// The default for other head filters will be set to 0 which explicitly
        /// asserted for track all which is to forcibly check all 
        /// </summary>
        public const long sOtherHeadFilters = 0;

        /// <summary>
        /// SUPPLIER SUPPORT ONLY - below field is to force the check to 
        /// match any bit that is set in the mask for which there may not be
        /// a predefined filter bit explicitly for that filter. So this is just a 
        /// catchall just in case a filter bit is not already defined explicitly.
        /// This is done just to avoid making a fix/patch release in the field.
        /// The following is the max long. A SET of the highest order bit of a long 
        /// should pass this test. If not, at least 64th bit is reserved for just 
        /// the following filters.
        /// </summary>
        public const long sCatchAllFilterBit = 9223372036854775807L;//Encoding for Max long


        /// <summary>
        /// Given the filter, retrieves the encoding of the filter 
        /// and returns the encoding to the caller
        /// </summary>
        /// <param name="filter"> return the encoding of the filter </param>
        public static long getFilterEncoding(ITransactionTraceFilter filter)
        {

            // Types 3 and 5 are composite filters; their encoding is the OR of the children's
            // encodings (or 0 if any child encodes as 0), so a composite matches any transaction
            // that any child could match.
            int filterType = filter.ITransactionTraceFilter_getFilterType();

            // if we have a set of filters nested within another filter
            // we can't have a single match bit. Instead we lookup
            // the encoding for the underlying filters
            if (filterType == 3 || filterType == 5)
            {
                // A composite with no children, or one not derived from ATransactionTraceFilter,
                // encodes as 0. That means "check always", because a zero bit passes every enabler
                // test.
                long index = 0;
                if (filter is ATransactionTraceFilter)
                {
                    foreach (ITransactionTraceFilter next in ((ATransactionTraceFilter)filter).getContainedTransactionFilters())
                    {
                        long temp = getFilterEncoding(next);
                        if (temp == sOtherHeadFilters)
                        {
                            return sOtherHeadFilters;
                        }
                        index = FilterMaskEnablerUtil.addFilterEnablerBitInField(temp, index);
                    }
                }
                // Example: children encoded 4 and 64 give 68, which matches a key with either bit
                // set.
                return index;
            }

            return getFilterEncodingFromFilterType(filterType, filter);

        }

        public static long getFilterEncodingFromFilterType(int filterType, ITransactionTraceFilter filter)
        {
            //Only head filters need to encoded
            if (!filter.isHeadFilter())
            {
                // Every non-head filter gets the tail bit (128), whatever its type.
                return sTailFilter;
            }

            if (filterType == 2)
            {
                // these are HTTP Param Filters; check the paramname
                // to determine w/ tibco
                return getFilterEncodingParamFilters((ParameterValueTransactionTraceFilter)filter);
            }
            if (filterType == 9)
            {
                return FilterEncodeHelper.sServletFilterEnablerBit;
            }
            if (filterType == 60)
            {
                return FilterEncodeHelper.sSoaFilterEnablerBit;
            }
            if (filterType >= 50 && filterType <= 59)
            {
                return FilterEncodeHelper.sTelcoFilterEnablerBit;
            }
            if (filterType >= 70 && filterType <= 79)
            {
                return FilterEncodeHelper.sSysviewFilterEnablerBit;
            }

            // 0 means the filter is checked for every transaction, whatever its enabler key.
            return FilterEncodeHelper.sOtherHeadFilters;
        }

        /// <summary>
        /// The filter defines the kind of filter namespace -
        /// I.e. if http / servlet filters
        /// </summary>
        public static long getFilterEncodingParamFilters(ParameterValueTransactionTraceFilter filter)
        {
            // if http filters then sServletFilterEnablerBit
            // else if tibco then set as sTibcoFilterEnablerBit
            string paramName = filter.getParameterName();
            if (paramName != null)
            {
                // Prefix tests are ordered, so the first matching group wins. "businessprocess"
                // appears in both later groups, so it always gets the Tibco bit. A null name falls
                // through to 0 and the filter is always checked.
                if (paramName.StartsWith("httprequest.header.") || paramName.StartsWith("httprequest.attribute.") || paramName.StartsWith("httprequest.parameter.") || paramName.StartsWith("httpsession.attribute.") || paramName.StartsWith("Session ID") || paramName.StartsWith("User ID") || paramName.StartsWith("URL") || paramName.StartsWith("URL Query"))
                {
                    return FilterEncodeHelper.sServletFilterEnablerBit;

                }
                else if (paramName.StartsWith("servicename") || paramName.StartsWith("namespace") || paramName.StartsWith("operationname") || paramName.StartsWith("businessprocess") || paramName.StartsWith("messageserver"))
                {
                    // The Tibco bit has the same value (8) as the SOA bit, so the two kinds cannot
                    // be told apart by mask.
                    return FilterEncodeHelper.sTibcoFilterEnablerBit;
                }
                else if (paramName.StartsWith("businessstatemachine") || paramName.StartsWith("businessprocess") || paramName.StartsWith("mediationflow") || paramName.StartsWith("mediationflowoperation") || paramName.StartsWith("adapternode"))
                {
                    return FilterEncodeHelper.sSoaFilterEnablerBit;
                }

            }
            return FilterEncodeHelper.sOtherHeadFilters;
        }

    }

}

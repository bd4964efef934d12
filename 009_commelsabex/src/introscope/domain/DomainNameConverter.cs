namespace com.melsabex.introscope.domain
{
    using com.melsabex.util.text;
    using System;
    using com.melsabex.util;
    using com.melsabex.wilyassert;

    /// <summary>
    /// This class converts a full domain name based upon the Introscope domain separator into
    /// a domain name that is presented to the user.  For example: for the user domain name
    /// "domain1/domain2/domain3/domain4" this class will return "domain4".  For a domain name
    /// without a separator, such as "domain1", this class will return "*domain1*".
    /// </summary>
    public class DomainNameConverter {

        /// <summary>
        /// The localizer is not used; this overload exists so callers can pass one.
        /// </summary>
        public DomainNameConverter(IStringLocalizer localizer)
            : this()
        {
        }

        private DomainNameConverter() {
        }

        /// <summary>
        /// This method takes a fully qualified domain name and parses the last value out of it and returns
        /// it.  The value returned is the name of the domain that will be displayed in the triage map.
        /// 
        /// Format input param is the full name of the domain, i.e.: domain1/domain2/domain3/domain4
        /// </summary>
        /// <param name="fullName">the full Introscope domain name that is the domain's qualified name</param>
        /// <returns>a simple name for a domain with the domain marker added</returns>
        public static String convertName(String fullName) {
            // Splits on "/". For example, "domain1/domain2/domain3" gives three parts, and the
            // last part, "domain3", is returned.
            String[] domainNameParts = StringUtils.parseList(fullName, KDomainConstants_Fields.kDomainSeparatorString);

            Assertion.melsabexAssert(domainNameParts.Length > 0);

            // The last part is the display name.
            String domainName = domainNameParts[domainNameParts.Length - 1];
        
            // A name with no separator, such as "domain1", gets asterisks around it, which gives
            // "*domain1*".
            if (domainNameParts.Length == 1) {
                return String.Format("*{0}*", new Object[]{domainName});        
            } else {
                return domainName;
            }
        }
    }
}

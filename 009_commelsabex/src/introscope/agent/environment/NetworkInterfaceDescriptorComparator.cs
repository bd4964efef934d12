using System;
using System.Collections;

namespace com.melsabex.introscope.agent.environment
{
    /// <summary>
    /// Comparator of <seealso cref="NetworkInterfaceDescriptor"/> instances,
    /// letting the user specify the IP family preference with one of the static members supported by this class:
    /// <ul>
    ///     <li><seealso cref="IP_FAMILY_ORDER_NONE"/> - sort by weight, break ties with sorting by alphanumeric ascending interface name, then interface index.</li>
    ///     <li><seealso cref="IP_FAMILY_ORDER_IPV6_FIRST"/> - sort by weight, then sort IPv6 first; for same IP family, sort by alphanumeric ascending interface name, then interface index.</li>
    ///     <li><seealso cref="IP_FAMILY_ORDER_IPV4_FIRST"/> - sort by weight, then sort IPv4 first; for same IP family, sort by alphanumeric ascending interface name, then interface index.</li>
    /// </ul>
    /// </summary>
    public class NetworkInterfaceDescriptorComparator : IComparer {
        /// <summary>
        /// These values multiply the ordinal comparison of family strings, so their sign sets the
        /// direction and 0 turns the family step off.
        /// </summary>
        public const int IP_FAMILY_ORDER_IPV4_FIRST = 1;
        public const int IP_FAMILY_ORDER_NONE = 0;
        public const int IP_FAMILY_ORDER_IPV6_FIRST = -1;

        private int ipFamilyOrder;

        public NetworkInterfaceDescriptorComparator() : this(IP_FAMILY_ORDER_NONE)
        {
        }

        /// <summary>
        /// Any int is accepted. Only its sign affects ordering, since it only scales the family
        /// comparison result.
        /// </summary>
        public NetworkInterfaceDescriptorComparator(int ipFamilyOrder)
        {
            this.ipFamilyOrder = ipFamilyOrder;
        }

        public virtual int Compare(Object o1, Object o2)
        {
            // Both arguments must be NetworkInterfaceDescriptor, or the cast throws
            // InvalidCastException.
            NetworkInterfaceDescriptor nid1 = (NetworkInterfaceDescriptor)o1;
            NetworkInterfaceDescriptor nid2 = (NetworkInterfaceDescriptor)o2;

            // Reversed operands give descending weight. For example, weights 5 and 3 give -2, so
            // the weight-5 interface sorts first.
            int compareTo = nid2.getWeight() - nid1.getWeight();
            if (compareTo != 0)
            {
                return compareTo;
            }

            // alphanumeric sorting of the IP family, direction given by ipFamilyOrder (descending puts IPv6 before IPv4)
            compareTo = string.CompareOrdinal(nid1.getIpAddressFamily(), nid2.getIpAddressFamily()) * ipFamilyOrder;
            if (compareTo != 0)
            {
                return compareTo;
            }

            string name1 = nid1.getName();
            string name2 = nid2.getName();

            if (name1 == null)
            {
                if (name2 == null)
                {
                    // bad coding conventions: does not adhere to standard: assure symmetry and transitivity
                    return -1;
                }
            }
            else
            {
                // Ordinal comparison keeps name order independent of the current culture.
                int c = string.CompareOrdinal(name1, name2);
                if (c != 0)
                {
                    return c;
                }
            }
            // The last tie-break is ascending interface index. For example, indexes 2 and 7 give
            // -5, so index 2 comes first.
            return nid1.getIndex() - nid2.getIndex();
        }
    }

}

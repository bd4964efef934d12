using System.Collections.Generic;

namespace com.melsabex.util
{
    /// <summary>
    /// Interface for comparing two arbitrary objects.
    /// </summary>
    public interface IComparer
    {
        /// <summary>
        /// Gives boolean lessThan and equalTo instead of a signed compare result; greater-than is
        /// when both are false.
        /// </summary>
        bool lessThan(object obj1, object obj2);

        bool equalTo(object obj1, object obj2);
    }
}

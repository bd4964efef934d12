/*
 * Wraps a string array so it can serve as a value-based key, compared and hashed by its elements
 * rather than by the array reference.
 */
using System.Linq;

namespace com.melsabex.introscope.agent.metric.calculator
{
    /// <summary>
    /// A class to hold values of the variables passed through to calculate().
    /// </summary>
    public class Variables
    {
        private string[] vars;

        public Variables(string[] vars)
        {
            this.vars = vars;
        }

        /// <summary>
        /// Match the hashCode implementation of Java's Arrays.asList().
        /// </summary>
        public override int GetHashCode()
        {
            // Folds each element into res as 31 * res + hash, with null counting as 0; for ["a",
            // null] the result is 31 * (31 + hash("a")) + 0.
            int prime = 31;
            int res = 1;
            foreach (string n in vars)
            {
                res = (prime * res) + (n == null ? 0 : n.GetHashCode());
            }
            return res;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }
            if (!(obj is Variables))
            {
                return false;
            }
            Variables other = (Variables)obj;
            // Equal when both arrays are the same object or both null, or when neither is null and
            // they hold equal strings in the same order.
            if (!object.Equals(vars, other.vars) && (vars == null || other.vars == null || !vars.SequenceEqual(other.vars)))
            {
                return false;
            }
            return true;
        }
    }
}

using System;
using com.melsabex.dotnetglue.java.lang.reference;

namespace com.melsabex.introscope.agent.trace.cas.impl
{
    /// <summary>
    /// Weak reference that keeps the referent's identity hash, so it stays usable as a map key
    /// after the referent has been collected.
    /// </summary>
    public class WeakIdentityReference : WeakReferenceGlue
    {
        private int fHash;
        public WeakIdentityReference(Object referent) : base(referent)
        {
            // Captured while the referent is alive; GetHashCode must not change once the reference
            // sits in a hash table.
            fHash = com.melsabex.dotnetglue.java.lang.SystemGlue.identityHashCode(referent);
        }

        // We don't care about the equals method of these weak references. Just the refernt and identity of the reference itself
        public override bool Equals(Object o)
        {
            if (!(o is WeakReferenceGlue))
            {
                return false;
            }
            Object targetObject = ((WeakReferenceGlue)o).getTarget();
            // A cleared reference can no longer be compared by target, so equality falls back to
            // the stored identity hash.
            if(targetObject == null)
            {
                return (o.GetHashCode() == fHash);
            }
            // Reference identity, not Equals, so two distinct but equal referents are never
            // treated as one key.
            return (getTarget() == targetObject);
        }
        public override int GetHashCode()
        {
            return fHash;
        }
    }
}

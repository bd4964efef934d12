/*
 * Keeps a per-instance value in the logical call context, under a key built from the type name and
 * a fresh GUID so two instances never share a slot.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace System.Threading
{
    public class AsyncLocal<T>
    {
        private string fVarId;

        public AsyncLocal()
        {
            fVarId = "AsyncLocal<" + typeof(T).FullName + "> : " + Guid.NewGuid().ToString();
        }

        public T Value
        {
            get
            {
                if (CallContext.LogicalGetData(fVarId) != null)
                    return (T)CallContext.LogicalGetData(fVarId);

                return default(T);
            }
            set
            {
                // Null frees the slot instead of storing it; the getter then yields default(T).
                if (value == null)
                    CallContext.FreeNamedDataSlot(fVarId);
                else
                    CallContext.LogicalSetData(fVarId, value);
            }
        }
    }
}

/*
 * Keeps one value per instance in the remoting logical call context, under a key built from a new
 * GUID so separate instances use separate slots.
 */
using System;
using System.Runtime.Remoting.Messaging;

namespace com.melsabex.compat
{
	public class AsyncLocal<T>
	{
		private string fVarId;

		public AsyncLocal()
		{
			fVarId = "AsyncLocal<" + typeof(T).FullName + "> : " + Guid.NewGuid().ToString();
		}

		public T Value {
			get {
				object data = CallContext.LogicalGetData(fVarId);
				return data == null ? default(T) : (T)data;
			}
			set {
				// Null frees the slot, so the getter then returns default(T).
				if (value == null)
				{
					CallContext.FreeNamedDataSlot(fVarId);
					return;
				}
				CallContext.LogicalSetData(fVarId, value);
			}
		}
	}
}

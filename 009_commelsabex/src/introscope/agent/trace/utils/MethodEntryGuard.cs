using System.Collections.Generic;

namespace com.melsabex.introscope.agent.trace.utils
{
	/// <summary>
	/// Keeps a per-thread stack of guarded objects so a method that calls back into itself is
	/// traced only at the outer entry.
	/// </summary>
	public abstract class MethodEntryGuard<T> where T : class
	{
		protected T fTestObject;
		protected bool fAllow;

		protected abstract Stack<T> ThreadLocalStack { get; }


		public MethodEntryGuard (T testObject)
		{
			fTestObject = testObject;
		}

		public bool Allow {
			get { return fAllow; }
		}

		/// <summary>
		///     This method should be put into a BT as an entry tracer.
		///     It determines if the method it is attached to should be
		///     traced (fAllow = true).  fAllow is only set when the
		///     guarded object is not already on top of the thread's
		///     stack, so a recursive call is not pushed again.
		/// </summary>
		public void EnterMethod ()
		{
			Stack<T> stack =
				ThreadLocalStack;

			T prev =
				stack.Count == 0
					? default (T)
					: stack.Peek ();

			// Only the top of the stack is checked, so A calling B calling A still pushes A again.
			if (!(prev is string ? string.Equals (prev as string, fTestObject as string) : prev == fTestObject)) {
				fAllow = true;
				stack.Push (fTestObject);
			}
		}

		/// <summary>
		///     This method should be put into a BT as an exit tracer
		///     and should be attached to the same method as the
		///     corresponding entry tracer.
		///     If fAllow was set by the entry tracer, the guarded
		///     object is removed from the thread's stack.
		/// </summary>
		public void ExitMethod ()
		{
			// Entry and exit must pair up on the same thread, or pops would remove another guard's
			// entry.
			if (fAllow) {
				ThreadLocalStack.Pop ();
			}
		}
	}

	public class ByMethodNameMethodEntryGuard : MethodEntryGuard<string>
	{
		/// <summary>
		/// One stack per thread, created lazily because thread-static fields start out null on each
		/// thread.
		/// </summary>
		[System.ThreadStaticAttribute]
		static Stack<string> sTLStack;

		public ByMethodNameMethodEntryGuard (string name) : base (name) { }

		protected override Stack<string> ThreadLocalStack {
			get {
				if (sTLStack == null) {
					sTLStack = new Stack<string> ();
				}
				return sTLStack;

			}
		}

	}

	public class ByInstanceMethodEntryGuard : MethodEntryGuard<object>
	{
		[System.ThreadStaticAttribute]
		static Stack<object> sTLStack;

		public ByInstanceMethodEntryGuard (object instance) : base (instance) { }

		protected override Stack<object> ThreadLocalStack {
			get {
				if (sTLStack == null) {
					sTLStack = new Stack<object> ();
				}

				return sTLStack;
			}
		}
	}
}

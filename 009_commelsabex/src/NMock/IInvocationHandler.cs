using System;
using System.Reflection;

namespace NMock
{
	/// <summary>
	/// Receives every call made on a proxy built by <see cref="NMock.Dynamic.ClassGenerator"/>.
	/// </summary>
	public interface IInvocationHandler
	{
		/// <summary>
		/// Handles a call of <paramref name="method"/>; primitive arguments arrive boxed as the
		/// Java glue boxes (IntegerGlue, BooleanGlue, ...), and a primitive result is expected in
		/// the same form.
		/// </summary>
		object Invoke(MethodInfo method, params object[] args);
	}
}

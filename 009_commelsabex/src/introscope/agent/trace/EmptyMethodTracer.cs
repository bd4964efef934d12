/*
 * A method tracer that accepts every tracer callback and does nothing with any of them. This
 * covers initialization, parameter and return values of every signed, unsigned, floating, bool,
 * char and object type, thrown exceptions, the invocation object, the called method, and start and
 * finish. It has no fields, so calls in any order, with any index and any value, including null,
 * have no effect and cannot fail.
 */
using System.Reflection;

namespace com.melsabex.introscope.agent.trace
{
	public sealed class EmptyMethodTracer : IParameterizedMethodTracer, IMethodTracer
	{
		/// <summary>
		/// All four arguments are ignored; there is no state to set up, so later calls do not
		/// depend on this one.
		/// </summary>
		public void IMethodTracer_initialize(object tracedObject, string className, string methodName, string parameter)
		{
		}
		/// <summary>
		/// The descriptor is not parsed and nothing is allocated, so setParameter accepts any index
		/// without a bounds check.
		/// </summary>
		public void IParameterizedMethodTracer_allocateSpace(string descriptor)
		{
		}
		/// <summary>
		/// This and each setParameter overload below discard both the index and the value.
		/// </summary>
		public void IParameterizedMethodTracer_setParameter(int index, sbyte value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, char value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, double value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, float value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, int value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, long value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, short value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, bool value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, object value_Renamed)
		{
		}
		/// <summary>
		/// Start and finish record nothing, so unpaired or repeated calls leave no trace.
		/// </summary>
		public void IMethodTracer_startTrace()
		{
		}
		public void IMethodTracer_finishTrace()
		{
		}
		/// <summary>
		/// Each setReturnValue overload, whether it is signed, unsigned, floating or object, drops
		/// its value.
		/// </summary>
		public void IParameterizedMethodTracer_setReturnValue(sbyte value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(char value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(double value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(float value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(int value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(long value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(short value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(bool value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(object value_Renamed)
		{
		}
		/// <summary>
		/// Both exception setters, one per interface, discard the exception.
		/// </summary>
		public void IParameterizedMethodTracer_setThrownException(object exception)
		{
		}
		public void IMethodTracer_setThrownException(object exception)
		{
		}
		public void IMethodTracer_setReturnValue(object value_Renamed)
		{
		}
		public void IMethodTracer_setInvocationObject(object o)
		{
		}
		/// <summary>
		/// The MethodBase is not inspected or kept.
		/// </summary>
		public void IMethodTracer_setCalledMethod(MethodBase m)
		{
		}
		/// <summary>
		/// The unsigned overloads match the signed ones and likewise ignore their arguments.
		/// </summary>
		public void IParameterizedMethodTracer_setParameter(int index, byte value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, ushort value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, uint value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setParameter(int index, ulong value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(byte value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(ushort value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(uint value_Renamed)
		{
		}
		public void IParameterizedMethodTracer_setReturnValue(ulong value_Renamed)
		{
		}
	}
}

/*
 * Extends IMethodTracer so that arguments, selected by an int index, and return values can be
 * passed as each primitive type, with object overloads for all other types.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface IParameterizedMethodTracer : IMethodTracer
    {
        /// <summary>
        /// Overload resolution picks the exact type: an int argument goes to the int overload and a
        /// short variable to the short one, while a decimal or an enum converts only to object and
        /// is boxed.
        /// </summary>
        void IParameterizedMethodTracer_setParameter(int index, sbyte value);
        void IParameterizedMethodTracer_setParameter(int index, byte value);
        void IParameterizedMethodTracer_setParameter(int index, ushort value);
        void IParameterizedMethodTracer_setParameter(int index, char value);
        void IParameterizedMethodTracer_setParameter(int index, uint value);
        void IParameterizedMethodTracer_setParameter(int index, double value);
        void IParameterizedMethodTracer_setParameter(int index, float value);
        void IParameterizedMethodTracer_setParameter(int index, int value);
        void IParameterizedMethodTracer_setParameter(int index, long value);
        void IParameterizedMethodTracer_setParameter(int index, ulong value);
        void IParameterizedMethodTracer_setParameter(int index, short value);
        void IParameterizedMethodTracer_setParameter(int index, bool value);
        void IParameterizedMethodTracer_setParameter(int index, object value);
        /// <summary>
        /// The IParameterizedMethodTracer_ prefix makes these methods separate from
        /// IMethodTracer_setReturnValue(object), so an implementer must supply both.
        /// </summary>
        void IParameterizedMethodTracer_setReturnValue(sbyte value);
        void IParameterizedMethodTracer_setReturnValue(byte value);
        void IParameterizedMethodTracer_setReturnValue(ushort value);
        void IParameterizedMethodTracer_setReturnValue(char value);
        void IParameterizedMethodTracer_setReturnValue(uint value);
        void IParameterizedMethodTracer_setReturnValue(double value);
        void IParameterizedMethodTracer_setReturnValue(float value);
        void IParameterizedMethodTracer_setReturnValue(int value);
        void IParameterizedMethodTracer_setReturnValue(long value);
        void IParameterizedMethodTracer_setReturnValue(ulong value);
        void IParameterizedMethodTracer_setReturnValue(short value);
        void IParameterizedMethodTracer_setReturnValue(bool value);
        void IParameterizedMethodTracer_setReturnValue(object value);
        /// <summary>
        /// This is separate from the inherited IMethodTracer_setThrownException, and both must be
        /// implemented.
        /// </summary>
        void IParameterizedMethodTracer_setThrownException(object exception);
    }
}

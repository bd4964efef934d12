/*
 * Answers reflected accumulator calls by method name. A call to the shut-off query returns a boxed
 * true; every other call returns null.
 */
using System.Reflection;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;

namespace com.melsabex.introscope.agent.stat
{
	/// <summary>
	/// Pluggable version of InvocationHandler that will return appropriate NullAccumulator values
	/// </summary>
	public class NullAccumulatorInvocationHandler : InvocationHandlerGlue
	{

		public const string accumulatorShutoffMethodName = "IDataAccumulator_isShutOff";


		public virtual object invoke(object objectInvoke, MethodInfo methodObject, object[] objectInvoke2)
		{

			// Only the method name is compared, so any overload with this name also gets true.
			if (methodObject.Name.Equals(accumulatorShutoffMethodName))
			{
				return BooleanGlue.kTrue;
			}


			return null;

		}

	}
}

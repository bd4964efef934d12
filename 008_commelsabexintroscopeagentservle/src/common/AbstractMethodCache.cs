using System;
using System.Reflection;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	/// <summary>
	/// A cache of the methods that tracers call by reflection, one slot per method index. Each
	/// index names a method (<c>m_methodNames</c>) and optionally the class to look it up on
	/// instead of the object's own type (<c>m_overrideClassNames</c>).
	/// </summary>
	public abstract class AbstractMethodCache
	{
		protected internal System.String[] m_methodNames;
		protected internal System.String[] m_overrideClassNames;

		/// <summary>The method of this index for the given object, or null when there is none.</summary>
		internal abstract MethodInfo getMethod(System.Object object_Renamed, int methodIndex, InvocationData invocationData, System.Type[] argClassArray, System.String tracerName);

		/// <summary>The method of this index on the given class, or null when there is none.</summary>
		internal abstract MethodInfo getMethodForClass(System.Type objClass, int methodIndex, InvocationData invocationData, System.Type[] argClassArray, System.String tracerName);

		/// <summary>Whether the object has the method of this index; a missing method is not reported.</summary>
		internal abstract bool isMethodPresent(System.Object obj, int methodIndex, System.Type[] argClassArray, System.String tracerName);

		public virtual System.String getMethodName(int methodIndex)
		{
			return m_methodNames[methodIndex];
		}

		/// <summary>The class to look the method of this index up on, or null to use the object's type.</summary>
		public virtual System.String getOverrideClassName(int methodIndex)
		{
			if (m_overrideClassNames == null || methodIndex >= m_overrideClassNames.Length)
			{
				return null;
			}
			return m_overrideClassNames[methodIndex];
		}
	}
}

/*
 * Compares two objects by their concrete type name and by the values returned from their public
 * methods whose names start with lowercase "get". Method matchers returned by a getter are
 * compared by type name and then by their own Equals. A getter that throws during the comparison
 * is reported to standard error and then treated as matching.
 */
namespace com.melsabex.introscope.autoprobe.dynamic
{
	using System;
	using IMethodMatcher = com.melsabex.diagnos.cmp.methodmatcher.IMethodMatcher;
	using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
	using MethodGlue = com.melsabex.dotnetglue.java.lang.reflect.MethodGlue;
	using System.Reflection;

	public class EqualsProxy
	{
		private object delegate_Renamed;
		private const string kGetter = "get";
		private static readonly object[] kEmptyObjArray = new object[] {};

		public EqualsProxy(object delegate_Renamed)
		{
			this.delegate_Renamed = delegate_Renamed;
		}

		public virtual object getDelegate()
		{
			return delegate_Renamed;
		}

		/// <summary>
		/// obj is cast to EqualsProxy without a check. The getter is looked up on the other object
		/// by name and parameter types and invoked on both objects with no arguments. The prefix
		/// test is case-sensitive, so .NET methods such as GetType and GetHashCode are not
		/// included. Because the type names must match first, the lookup targets the same type.
		/// </summary>
		public override bool Equals(object obj)
		{
			object other = ((EqualsProxy) obj).getDelegate();
			if (!delegate_Renamed.GetType().FullName.Equals(other.GetType().FullName))
			{
				return false;
			}

			MethodInfo[] myMethods = delegate_Renamed.GetType().GetMethods();
            foreach (MethodInfo myMethod in myMethods)
			{
				if (myMethod.Name.StartsWith(kGetter))
				{
					try
					{
						MethodInfo otherMethod = ClassGlue.getMethod(other.GetType(), myMethod.Name, MethodGlue.getParameterTypes(myMethod));
						object myResult = MethodGlue.invoke(myMethod, delegate_Renamed, kEmptyObjArray);
						object otherResult = MethodGlue.invoke(otherMethod, other, kEmptyObjArray);
						// Method matchers are compared by concrete type and by their own Equals,
						// which compares their patterns.
						if (myResult is IMethodMatcher)
						{
							if (!isMethodMatcherEqual((IMethodMatcher) myResult, (IMethodMatcher) otherResult))
							{
								return false;
							}
						}
						else if (!object.Equals(myResult, otherResult))
						{
							return false;
						}
					}
					catch (Exception e)
					{
						SupportClass.WriteStackTrace(e, Console.Error);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Different concrete matcher types are never equal, even if their own Equals would accept
		/// each other.
		/// </summary>
		private bool isMethodMatcherEqual(IMethodMatcher myMethodMatcher, IMethodMatcher otherMethodMatcher)
		{
			if (myMethodMatcher.GetType().FullName.Equals(otherMethodMatcher.GetType().FullName))
			{
				return myMethodMatcher.Equals(otherMethodMatcher);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}

using System;

namespace com.melsabex.isengard.util.reflect
{

	/// <summary>A set of utility methods convenient for working with reflection.
    /// This includes a set of constructor invocation methods so that a user does not need to wrap
    /// the argument "parameter" in an array.
	/// </summary>
	public class ReflectionUtils
	{
		private ReflectionUtils(){}

		/// <summary>
		/// Returns the first public constructor, in GetConstructors order, whose parameter count
		/// matches and whose every parameter is assignable from the given type. For example,
		/// {typeof(string)} matches ctor(object), and an empty array matches the parameterless
		/// constructor.
		/// </summary>
		public static System.Reflection.ConstructorInfo findConstructor(System.Type clazz, System.Type[] classParam)
		{
			System.Reflection.ConstructorInfo result = null;
			System.Reflection.ConstructorInfo[] constructors = clazz.GetConstructors();
			for (int i = 0, limit = constructors.Length; (i < limit) && (result == (System.Reflection.ConstructorInfo) null); i++)
			{
				System.Reflection.ConstructorInfo ctor = (constructors[i]);
				System.Type[] ctorParams = com.melsabex.dotnetglue.java.lang.reflect.ConstructorGlue.getParameterTypes(ctor);
				bool assignable = false;
				if (ctorParams.Length == classParam.Length)
				{
					int count = 0;
					for (int j = 0; j < classParam.Length; j++)
					{
						if (!ctorParams[j].IsAssignableFrom(classParam[j]))
						{
							break;
						}
						count++;
					}
					assignable = (count == ctorParams.Length);
				}
				if (assignable)
				{
					result = ctor;
				}
			}
			if (result == (System.Reflection.ConstructorInfo)null)
			{
                com.melsabex.dotnetglue.java.util.ListGlue param = new com.melsabex.dotnetglue.java.util.ArrayListGlue(classParam.Length);
				for (int i = 0; i < classParam.Length; i++)
				{
					param.add(classParam[i].FullName);
				}
				// No match throws MissingMethodException listing the requested type names.
				throw new System.MissingMethodException("Could not find constructor for class: " + clazz.FullName + " taking parameters of type: " + SupportClass.CollectionToString(param));
			}
			return result;
		}
	}
}

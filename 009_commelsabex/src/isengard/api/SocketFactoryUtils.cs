/*
 * Instantiates a socket factory class by reflection, choosing a public constructor that takes
 * either a single feedback channel or an IndexedProperties followed by a feedback channel. Before
 * using the single-argument form, it publishes two boolean settings from the properties as
 * process-wide system properties.
 */
namespace com.melsabex.isengard.api
{
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using com.melsabex.dotnetglue.java.lang;
	using System;
	using System.Reflection;
using com.melsabex.dotnetglue.java.lang.reflect;

	public class SocketFactoryUtils
	{
		public const string kReuseSocketAddrPropertyName = "introscope.enterprisemanager.serversockets.reuseaddr";

		public const string kSocketAbortiveClosePropertyName = "introscope.enterprisemanager.sockets.abortiveclose";

	    private SocketFactoryUtils()
	    {
	    }

		public static object createSocketFactory(Type factoryClass, IndexedProperties properties, IModuleFeedbackChannel feedback)
		{
			ConstructorInfo[] constructors = factoryClass.GetConstructors();
            
            object factory = null;

            // The loop stops at the first matching constructor. GetConstructors returns them in no
            // guaranteed order, so a class offering both forms may be built either way.
            for (int i = 0; factory == null && i < constructors.Length; i++)
            {
                ConstructorInfo constructor = constructors[i];
                if (isSocketFactoryConstructorNoProperties(constructor))
                {
                    //need to set this for the other ISocketFactories refactored off DefaultSocketFactory restrictions
                    SystemGlue.setProperty(kReuseSocketAddrPropertyName, Convert.ToString(properties.getBooleanProperty(kReuseSocketAddrPropertyName)));
                    // Convert.ToString writes the booleans as "True" or "False"; these system
                    // properties stay set after this call returns.
                    SystemGlue.setProperty(kSocketAbortiveClosePropertyName, Convert.ToString(properties.getBooleanProperty(kSocketAbortiveClosePropertyName)));

                    factory = constructor.Invoke(new object[] { feedback });
                }
                else if( isSocketFactoryConstructorWithProperties(constructor) )
                {
                    factory = constructor.Invoke(new object[] { properties, feedback });
                }
            }

			// When no constructor matches, including a class with no public ones, the method
			// throws a plain Exception naming the class.
			if( factory == null )
			{
				throw new Exception("No appropriate constructor found for socket factory named " + factoryClass);
			}

		    return factory;
		}

		/// <summary>
		/// IsAssignableFrom accepts a parameter declared as IModuleFeedbackChannel or as any type
		/// implementing it.
		/// </summary>
		private static bool isSocketFactoryConstructorNoProperties(ConstructorInfo constructor)
		{
			Type[] parameterTypes = ConstructorGlue.getParameterTypes(constructor);
			return (parameterTypes.Length == 1) && (typeof(IModuleFeedbackChannel).IsAssignableFrom(parameterTypes[0]));
		}

		private static bool isSocketFactoryConstructorWithProperties(ConstructorInfo constructor)
		{
			Type[] parameterTypes = ConstructorGlue.getParameterTypes(constructor);
		    return (parameterTypes.Length == 2) && (typeof(IndexedProperties).IsAssignableFrom(parameterTypes[0])) && (typeof(IModuleFeedbackChannel).IsAssignableFrom(parameterTypes[1]));
		}
	}
}

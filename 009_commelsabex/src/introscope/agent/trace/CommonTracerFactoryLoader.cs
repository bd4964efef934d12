/*
 * Builds a common tracer factory from a plugin class name. createTracerFactory asks the base
 * loader for the type, parses the parameter string into an AttributeListing, and constructs the
 * factory with the agent, attributes, probe and traced object, or with the agent alone. The
 * factory it returns holds the parsed attributes; null means creation failed.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.util.properties;
namespace com.melsabex.introscope.agent.trace
{
	internal class CommonTracerFactoryLoader:AgentPluginLoader<ICommonTracerFactory>
	{
		private System.Type[] kConfiguredFactoryCtorArgs = new System.Type[] { typeof(IAgent), typeof(AttributeListing), typeof(ProbeIdentification), typeof(Object)};
		private const String kPluginType = "commontracer";
		private const int kPluginVersion = 1;
		public CommonTracerFactoryLoader(IAgent agent):base(agent, CommonTracerFactoryLoader.kPluginType, 1)
		{
		}
		public ICommonTracerFactory createTracerFactory(String className, String parameters, ProbeIdentification probeId, System.Object tracedObject)
		{
			ICommonTracerFactory obj = null;
			System.Type aClass = findPluginType(className);
			// An unknown class returns null without any error report.
			if (aClass != null)
			{
				AttributeListing attrs = new AttributeListing();
				attrs.load(parameters);
				// A type without this four-argument constructor is built with a constructor taking
				// only the agent.
				if (aClass.GetConstructor(kConfiguredFactoryCtorArgs) != null)
				{
					object[] ctorArgs = new object[] { getAgent(), attrs, probeId, tracedObject};
                    obj = createInstance(aClass, ctorArgs);
				}
				else
				{
					object[] ctorArgs = new object[] { getAgent() };
					obj = createInstance(aClass, ctorArgs);
				}
				if (obj == null)
				{
					getFeedback().error("Failed to create " + className + " instance.");
				}
				else
				{
					// Factories built with the agent alone get their parameters here.
					obj.ICommonTracerFactory_Parameters = attrs;
				}
			}
			return obj;
		}
	}
}

using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.@extension
{
	
	
	/// <summary>
	/// Base class for Extension's implementation that allows for the loading of dynamic classes (user
	/// instrumentation used by the extension).
	/// </summary>
	public abstract class DynamicClassLookup
	{
		private void  InitBlock()
		{
			// A private marker object is the monitor, so code outside this class cannot take the
			// same lock.
			fLock = new Lock();
		}
		
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="agent">The agent being extended.</param>
		/// <param name="expectedType">The class or superclass of all loaded dyanmic class must implement.</param>
		public DynamicClassLookup(IAgent agent, System.Type expectedType, System.Type[] constructorParameterTypes)
        {

			InitBlock();
			Assertion.melsabexAssert(agent != null);
			Assertion.melsabexAssert(expectedType != null);
			Assertion.melsabexAssert(constructorParameterTypes != null);
			fAgent = agent;
			fExpectedType = expectedType;
			fConstructorParameterTypes = constructorParameterTypes;
			fDynamicClasses = new HashMapGlue();
            fDynamicTypes = new System.Collections.Generic.Dictionary<string, Type>();
		}
		
		/// <summary>
		/// Get the lock used while manipulating the fDynamicClasses map.
		/// </summary>
		private Lock getLock()
		{
			return fLock;
		}
		
		/// <summary>
		/// Get the agent associated with this DynamicClassLookup.
		/// </summary>
		/// <returns> The non-null Agent associated with this DynamicClassLookup. </returns>
		protected internal IAgent getAgent()
		{
			return fAgent;
		}
		
		/// <summary>
		/// Get the base type of all dynamic class lookups.
		/// </summary>
		/// <returns> The class or superclass that all dynamic class must implement. </returns>
		protected internal System.Type getExpectedType()
		{
			return fExpectedType;
		}
		
		/// <summary>
		/// Get the constructor parameter types s of all dynamic class lookups.
		/// </summary>
		/// <returns> The type of constructor values that must be used when creating an instance of a dynamic class.
		/// </returns>
		protected internal System.Type[] getConstructorParameterTypes()
		{
			return fConstructorParameterTypes;
		}
		
		/// <summary>
		/// Get the module feedback channel from the agent being extended.
		/// </summary>
		/// <returns> The non-null channel to use when report tracing or debugging messages. </returns>
		protected internal IModuleFeedbackChannel getModuleFeedback()
		{
			return getAgent().IAgent_getModuleFeedback();
		}
		
		/// <summary>
		/// Get the string localizer from the agent being extended.
		/// </summary>
		/// <returns> The non-null string localizer to use by default when a dynamic class does not provide 
		/// a class loader or when the path does not specify a string localizer. </returns>
		protected internal IStringLocalizer getStringLocalizer()
		{
			return getAgent().IAgent_getStringLocalizer();
		}
		
		/// <summary>
		/// Registers the specified dynamic class under the specified registered name.  Registered names
		/// are case-insensitive when referenced from the agent's configuration file.  This method is to
		/// be called by an extension at initialization time.  It is an error to try and registered a
		/// dynamic class using an already registered dynamic class name.
		/// </summary>
		/// <param name="dynamicName">The name used in the configuration file to reference the dynamicClass.</param>
		/// <param name="dynamicClass">A concrete class extending or implementing the expected type for this lookup.
		/// The class must have a constructor that accepts a single AgentAdapter object.</param>
		/// <param name="dynamicLocalizer">The string localizer for the dynamic class's instrumentation.</param> 
		/// <exception cref="InvalidDynamicClassException"> If the specified dynamic class does not extend or
		/// implement the required type. </exception>
		/// <exception cref="DuplicateDynamicClassException"> If a dynamic class is already registered with the
		/// specified name. </exception>
		public void register(System.String dynamicName, System.Type dynamicClass, IStringLocalizer dynamicLocalizer)
		{
			Assertion.melsabexAssert(dynamicName != null);
			Assertion.melsabexAssert(dynamicClass != null);
			Assertion.melsabexAssert(dynamicLocalizer != null);
			
			// Checked before the constructor so a wrong-typed class gets the wrong-type message
			// rather than a constructor error.
			if (!(getExpectedType().IsAssignableFrom(dynamicClass)))
			{
				throw new InvalidDynamicClassException("Class is not assignable to the expected type", new FormattedLocalizableMessage("Agent_Extension_Dynamic_Class_Wrong_Type_Error", dynamicName));
			}
			
			try
			{
				// The result is unused; the call only proves a constructor with the configured
				// parameter types exists.
				ClassGlue.getConstructor(dynamicClass, getConstructorParameterTypes());
			}
			catch (System.MissingMethodException exception)
			{
				throw new InvalidDynamicClassException(exception.Message, new FormattedLocalizableMessage("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", dynamicName));
			}
			catch (System.Security.SecurityException exception)
			{
				// Should never happen since extensions are loaded by the agent's class loader
				throw new InvalidDynamicClassException(exception.Message, new FormattedLocalizableMessage("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", dynamicName));
			}
			
			addDynamicClassEntry(dynamicName, dynamicClass, dynamicLocalizer);
			return ;
		}
		
		/// <summary>
		/// Add the specified entry to the <code>fDynamicClasses</code> map without performing any checks.
		/// </summary>
		private void  addDynamicClassEntry(System.String dynamicName, System.Type dynamicClass, IStringLocalizer dynamicLocalizer)
		{
			lock (getLock())
			{
				// The check and the insert share one lock, so two concurrent registrations of one
				// name cannot both succeed.
				if (fDynamicClasses.containsKey(dynamicName))
				{
					throw new DuplicateDynamicClassException("Attempting to register an dynamic class that is already registered", new FormattedLocalizableMessage("Agent_Extension_Dynamic_Class_Duplicate_Registration_Error", dynamicName));
				}
				// Each entry gets an adapter that pairs the agent with the class's own localizer.
				fDynamicClasses.put(dynamicName, new DynamicClassEntry(dynamicClass, AgentAdapter.createAdapter(getAgent(), dynamicLocalizer)));
			}
		}


        protected internal DynamicClassEntry loadDynamicClassEntry(System.String dynamicName)
		{
			lock (getLock())
			{
				DynamicClassLookup.DynamicClassEntry entry = (DynamicClassEntry)fDynamicClasses.getValue(dynamicName);
				// Load class since it is not registered:  pluggable markup
				if (entry == null)
				{
					// An unregistered name is resolved as a type name, and the entry uses the
					// plain agent; the type may be null if lookup fails.
					System.Type type = GetTypeFromExtensionAssemblies(dynamicName);
					entry = new DynamicClassEntry(type, getAgent());
				}
				return entry;
			}
		}

        private Type GetTypeFromExtensionAssemblies(string dynamicName)
        {
            // Check cached dynamic types first.
            if(fDynamicTypes.ContainsKey(dynamicName))
            {
                return fDynamicTypes[dynamicName];
            }
            // Check assembly extensions for a type match to provided type full name.
            Type dynamicType = null;
            System.Reflection.Assembly extensionAssembly = null;
            try
            {
                com.melsabex.util.extension.IExtension[] extensions = fAgent.IAgent_getExtensionAdministrator().GetExtensionsFromAssemblyExtensions();


                foreach (var extension in extensions)
                {
                    com.melsabex.util.extension.AssemblyExtension assemblyExtension = extension as com.melsabex.util.extension.AssemblyExtension;
                    if (assemblyExtension != null)
                    {
                        extensionAssembly = assemblyExtension.GetAssemblyExtensionProxy().getAssembly();
                        if (extensionAssembly != null)
                        {
                            dynamicType = extensionAssembly.GetType(dynamicName);
                            if (dynamicType != null)
                            {
                                break;
                            }
                        }
                    }
                }

                // Next: the type may be in this assembly itself.
                if (dynamicType == null)
                {
                    System.Reflection.Assembly extensionAssemby = this.GetType().GetTypeInfo().Assembly;
                    dynamicType = extensionAssemby.GetType(dynamicName);
                }
                 // Last: must be found with fully qualified name.
                if (dynamicType == null)
                {
                    // Last resort after extension assemblies and this class's own assembly.
                    dynamicType = ClassGlue.forName(dynamicName);
                }

                // Only found types are cached, so a miss is searched again on the next call.
                if(dynamicType != null)
                {
                    // Cache the discovered dynamic type
                    fDynamicTypes[dynamicName] = dynamicType;
                }
            }
            catch(Exception e)
            {
                // Lookup failures are logged and null is returned instead of throwing.
                getModuleFeedback().error(e.Message);
            }
            return dynamicType;
        }

		protected internal virtual void  addAllExtensions(DynamicClassLookup other)
		{
			// Copies without the lock or duplicate check; entries in other replace same-named ones
			// here.
			fDynamicClasses.putAll(other.fDynamicClasses);
		}
		
		/// <summary>
		/// Marker class to synchronize on when maniplating the fDynamicClasses map.
		/// </summary>
		private sealed class Lock
		{
		}
		
		protected internal sealed class DynamicClassEntry
		{
			public DynamicClassEntry(System.Type dynamicClass, IAgent dynamicAgent)
			{
				fDynamicClass = dynamicClass;
				fDynamicAgent = dynamicAgent;
			}
			
			public System.Type getDynamicClass()
			{
				return fDynamicClass;
			}
			
			public IAgent getDynamicAgent()
			{
				return fDynamicAgent;
			}
			
			private System.Type fDynamicClass;
			private IAgent fDynamicAgent;
		}
		
		private Lock fLock;
		private IAgent fAgent;
		private System.Type fExpectedType;
		private System.Type[] fConstructorParameterTypes;
		private MapGlue fDynamicClasses;
        private System.Collections.Generic.Dictionary<System.String, System.Type> fDynamicTypes;
	}
}

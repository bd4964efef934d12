/*
 * Turns a registered dynamic class name into an instance. load fetches the class entry from the
 * base lookup and checks that the class is assignable to the expected type. It then finds the
 * constructor whose parameters match the types given at construction and invokes it with the
 * arguments a subclass returns from getConstructorParameters for the entry's agent. Every failure
 * is logged as a localized error and yields null, so callers need only a null check.
 */
using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.@extension
{
    public abstract class InstantiableDynamicClassLookup : DynamicClassLookup
    {
        /// <summary>
        /// Must return values that match constructorParameterTypes in count and order;
        /// EventNoticerLoader returns the agent alone.
        /// </summary>
        protected internal abstract object[] getConstructorParameters(IAgent dynamicAgent);

        public InstantiableDynamicClassLookup(IAgent agent, Type expectedType, Type[] constructorParameterTypes) : base(agent, expectedType, constructorParameterTypes)
        {
        }

        public object load(string dynamicName)
        {
            object dynamicInstance = null;

            try
            {
                DynamicClassEntry dynamicClassEntry = loadDynamicClassEntry(dynamicName);
                Type dynamicClass = dynamicClassEntry.getDynamicClass();
                IAgent dynamicAgent = dynamicClassEntry.getDynamicAgent();

                // A class of the wrong type is reported and not instantiated, and the result stays
                // null.
                if (!getExpectedType().IsAssignableFrom(dynamicClass))
                {
                    IStringLocalizer stringLocalizer = getStringLocalizer();
                    getModuleFeedback().error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Wrong_Type_Error", dynamicName));
                }
                else
                {
                    try
                    {
                        // A missing matching constructor and a security refusal share one message.
                        // Other creation failures get their own message plus verbose details.
                        ConstructorInfo constructor = ClassGlue.getConstructor(dynamicClass, getConstructorParameterTypes());
                        dynamicInstance = constructor.Invoke(getConstructorParameters(dynamicAgent));
                    }
                    catch (MissingMethodException)
                    {
                        IStringLocalizer stringLocalizer = getStringLocalizer();
                        getModuleFeedback().error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", dynamicName));
                    }
                    catch (System.Security.SecurityException)
                    {
                        IStringLocalizer stringLocalizer = getStringLocalizer();
                        getModuleFeedback().error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", dynamicName));
                    }
                    catch (Exception ex)
                    {
                        IStringLocalizer stringLocalizer = getStringLocalizer();
                        getModuleFeedback().error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", dynamicName));
                        getModuleFeedback().verbose(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the entry lookup itself fails, before any type check runs.
                IStringLocalizer stringLocalizer = getStringLocalizer();
                getModuleFeedback().error(stringLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Creation_Error", dynamicName));
                getModuleFeedback().verbose(ex);
            }

            return dynamicInstance;
        }
    }
}

/*
 * Creates factory objects by type name at run time through reflection, so callers get a concurrent
 * map factory or linked-queue factory without a compile-time reference to its class. Each public
 * method passes a fixed class name and fixed messages to getConcurrentFactory, then casts the
 * result to the matching interface. getConcurrentFactory resolves the type, picks a constructor
 * and invokes it. Any failure it catches is reported through the feedback channel as an error plus
 * a debug entry carrying the exception, and null is returned, so callers must check for null.
 */
using System;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

using com.melsabex.dotnetglue.java.lang;
using System.Reflection;
using System.Security;

namespace com.melsabex.util.adt
{
	/// <summary> Helper class used to load concurrent factories</summary>
	public sealed class ConcurrentFactoryLoader
	{
		/// <summary>
		/// Fully qualified names are resolved at run time by ClassGlue.forName, so renaming those
		/// classes is not caught at compile time.
		/// </summary>
		private const System.String kConcurrentMapFactoryClassName = "com.melsabex.util.adt.ConcurrentMapFactory";
		private const System.String kConcurrentLinkedQueueFactoryClassName = "com.melsabex.util.adt.ConcurrentLinkedQueueFactory";
		
		public static IConcurrentMapFactory getConcurrentMapFactory(IModuleFeedbackChannel feedback)
		{
			// With no properties, the factory is built through its parameterless constructor.
			System.Object factory = getConcurrentFactory(feedback, null, kConcurrentMapFactoryClassName, "Error while loading ConcurrentMapFactory.", "getConcurrentMapFactory()");
			if (factory != null) {
				return (IConcurrentMapFactory) factory;
			}
			return null;
		}
		
		public static IConcurrentMapFactory getConcurrentMapFactory(IModuleFeedbackChannel feedback, IndexedProperties properties)
		{
			System.Object factory = getConcurrentFactory(feedback, properties, kConcurrentMapFactoryClassName, "Error while loading ConcurrentMapFactory.", "getConcurrentMapFactory()");
			if (factory != null) {
				return (IConcurrentMapFactory) factory;
			}
			return null;
		}
		
		public static IConcurrentLinkedQueueFactory getConcurrentLinkedQueueFactory(IModuleFeedbackChannel feedback, IndexedProperties properties)
		{
			System.Object factory = getConcurrentFactory(feedback, properties, kConcurrentLinkedQueueFactoryClassName, "Error while loading ConcurrentLinkedQueueFactory.", "getConcurrentLinkedQueueFactory()");
			if (factory != null) {
				return (IConcurrentLinkedQueueFactory) factory;
			}
			return null;
		}
		
		public static IConcurrentLinkedQueueFactory getConcurrentLinkedQueueFactory(IModuleFeedbackChannel feedback)
		{
			System.Object factory = getConcurrentFactory(feedback, null, kConcurrentLinkedQueueFactoryClassName, "Error while loading ConcurrentLinkedQueueFactory.", "getConcurrentLinkedQueueFactory()");
			if (factory != null) {
				return (IConcurrentLinkedQueueFactory) factory;
			}
			return null;
		}
		
		/// <summary>
		/// properties decides the constructor: null selects the parameterless one, and otherwise a
		/// constructor taking (IModuleFeedbackChannel, IndexedProperties) receives this feedback
		/// and properties. Every caught failure is reported through feedback, so it must not be
		/// null when that happens.
		/// </summary>
		private static System.Object getConcurrentFactory(IModuleFeedbackChannel feedback, IndexedProperties properties, System.String className, System.String errorString, System.String debugString)
		{
			System.Type factoryClass;
			try
			{
				factoryClass = ClassGlue.forName(className);
			}
			catch (TypeLoadException e)
			{
				feedback.error(errorString);
				feedback.debug(debugString, e);
				return null;
			}
			
			ConstructorInfo factoryConstructor = null;
			try
			{
				if (properties == null)
				{
					factoryConstructor = ClassGlue.getConstructor(factoryClass, new System.Type[]{});
				}
				else
				{
					factoryConstructor = ClassGlue.getConstructor(factoryClass, new System.Type[]{typeof(com.melsabex.util.feedback.IModuleFeedbackChannel), typeof(com.melsabex.util.properties.IndexedProperties)});
				}
			}
			catch (SecurityException e)
			{
				feedback.error(errorString);
				feedback.debug(debugString, e);
				return null;
			}
			catch (MissingMethodException e)
			{
				feedback.error(errorString);
				feedback.debug(debugString, e);
				return null;
			}
			
			// A null constructor ends the attempt with null, and nothing is reported.
			if (factoryConstructor == (ConstructorInfo) null)
			{
				return null;
			}
			
			// Invocation failures are reported and fall through to the final return null; an
			// exception thrown inside the factory's own constructor arrives wrapped in
			// TargetInvocationException.
			try
			{
				// Without properties, use the parameterless constructor.
				if (properties == null)
				{
					return factoryConstructor.Invoke(new object[]{});
				}
				else
				{
					return factoryConstructor.Invoke(new object[]{feedback, properties});
				}
			}
			catch (System.ArgumentException e)
			{
				feedback.error(errorString);
				feedback.debug(debugString, e);
			}
			catch (System.MethodAccessException e)
			{
				feedback.error(errorString);
				feedback.debug(debugString, e);
			}
			catch (System.UnauthorizedAccessException e)
			{
				feedback.error(errorString);
				feedback.debug(debugString, e);
			}
			catch (TargetInvocationException e)
			{
				feedback.error(errorString);
				feedback.debug(debugString, e);
			}
			
			return null;
		}
	}
}

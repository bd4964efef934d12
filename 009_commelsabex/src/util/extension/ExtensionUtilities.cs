using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.util.extension
{
    /// <summary>
	/// An utility class for extensions.
	/// </summary>
	/// <seealso cref="<a href="ExtensionConfiguration.txt">ExtensionConfiguration.txt</a>"><i>ExtensionConfiguration.txt</i></a></seealso>
	public sealed class ExtensionUtilities {
		/// <summary>
		/// Sentinel meaning "do not check the version". The public overloads assert expectedVersion
		/// &gt;= 0, so a caller can never pass this value by mistake.
		/// </summary>
		private const int kNoExpectedVersion = -1;
        /// <summary>
        /// Never assigned, so it is always null. Comparing expectedType against it therefore means
        /// "no type check requested".
        /// </summary>
        private static readonly Type kNoExpectedType;

		private ExtensionUtilities() {
			// Not instantiable
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// without checking the extension's version number or test the specified
		/// fPlugin against an expected type.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin) {
			// This overload performs no version check, no type check and no constructor arguments.
			// Null parameterTypes and initargs select the parameterless constructor.
			return doCreateEntryPointClass(feedback, localizer, plugin, kNoExpectedVersion, kNoExpectedType, null, null);
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// with the specified expected version number. No action is taken if
		/// the fPlugin's actual version doesn't match the specified value.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion) {
			// A negative version would collide with the kNoExpectedVersion sentinel and silently
			// disable the check.
			Assertion.melsabexAssert(expectedVersion >= 0);

			return doCreateEntryPointClass(feedback, localizer, plugin, expectedVersion, kNoExpectedType, null, null);
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// without checking the fPlugin's version number, but testing the specified
		/// fPlugin against the specified expected type. No action is taken if
		/// the fPlugin does not conform to the expected type.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, System.Type expectedType) {
			// A null type would equal kNoExpectedType and silently skip the type check.
			Assertion.melsabexAssert(expectedType != null);

			return doCreateEntryPointClass(feedback, localizer, plugin, kNoExpectedVersion, expectedType, null, null);
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// with the specified expected version number and expected type. No action
		/// is taken if the fPlugin's actual version doesn't match the specified value
		/// or if the fPlugin does not conform to the expected type.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, System.Type expectedType) {
			Assertion.melsabexAssert(expectedVersion >= 0);
			Assertion.melsabexAssert(expectedType != null);

			return doCreateEntryPointClass(feedback, localizer, plugin, expectedVersion, expectedType, null, null);
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// without checking the extension's version number or test the specified
		/// fPlugin against an expected type, but passing the specified arguments
		/// in the constructor; see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><code>java.lang.Class.getConstructor(java.lang.Class[])</code></a>"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, Type[] parameterTypes, Object[] initargs) {
			// Without a version or type check, the only thing that can make this return null is a
			// failed load or a failed construction.
			return doCreateEntryPointClass(feedback, localizer, plugin, kNoExpectedVersion, kNoExpectedType, parameterTypes, initargs);
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// with the specified expected version number. No action is taken if
		/// the fPlugin's actual version doesn't match the specified value, but passing
		/// the specified arguments in the constructor;
		/// see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><code>java.lang.Class.getConstructor(java.lang.Class[])</code></a>"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, Type[] parameterTypes, Object[] initargs) {
			Assertion.melsabexAssert(expectedVersion >= 0);

			return doCreateEntryPointClass(feedback, localizer, plugin, expectedVersion, kNoExpectedType, parameterTypes, initargs);
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// without checking the fPlugin's version number, but testing the specified
		/// fPlugin against the specified expected type. No action is taken if
		/// the fPlugin does not conform to the expected type, but passing
		/// the specified arguments in the constructor;
		/// see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><code>java.lang.Class.getConstructor(java.lang.Class[])</code></a>"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, System.Type expectedType, Type[] parameterTypes, Object[] initargs) {
			Assertion.melsabexAssert(expectedType != null);

			return doCreateEntryPointClass(feedback, localizer, plugin, kNoExpectedVersion, expectedType, parameterTypes, initargs);
		}

		/// <summary>
		/// Create the <i>Entry Point Class</i> defined by the specified plugin,
		/// with the specified expected version number and expected type. No action
		/// is taken if the fPlugin's actual version doesn't match the specified value
		/// or if the fPlugin does not conform to the expected type, but passing
		/// the specified arguments in the constructor;
		/// see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><code>java.lang.Class.getConstructor(java.lang.Class[])</code></a>"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		public static System.Object createEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, System.Type expectedType, Type[] parameterTypes, Object[] initargs) {
			Assertion.melsabexAssert(expectedVersion >= 0);
			Assertion.melsabexAssert(expectedType != null);

			// Both checks are applied before construction. A version mismatch means the class is
			// never even loaded.
			return doCreateEntryPointClass(feedback, localizer, plugin, expectedVersion, expectedType, parameterTypes, initargs);
		}

		/// <summary>
		/// Create the specified class, with the specified expected version number
		/// and expected type. No action is taken if the fPlugin's actual version doesn't
		/// match the specified value or if the fPlugin does not conform to the expected
		/// type, but passing the specified arguments in the constructor;
		/// see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getOwningExtension()">IPlugin.IPlugin_getOwningExtension()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><code>java.lang.Class.getConstructor(java.lang.Class[])</code></a>"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		public static System.Object createClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, System.Type expectedType, System.String className, Type[] parameterTypes, Object[] initargs) {
			// expectedType is not asserted here, so null is allowed and means "no type check", the
			// same as kNoExpectedType.
			Assertion.melsabexAssert(expectedVersion >= 0);

			return doCreateClass(feedback, localizer, plugin, expectedVersion, expectedType, className, parameterTypes, initargs);
		}

		/// <summary>
		/// Does a real job of creating the <i>Entry Point Class</i> defined by the specified plugin,
		/// with the specified expected version number and expected type. No action
		/// is taken if the fPlugin's actual version doesn't match the specified value
		/// or if the fPlugin does not conform to the expected type, but passing
		/// the specified arguments in the constructor;
		/// see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><code>java.lang.Class.getConstructor(java.lang.Class[])</code></a>"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		private static Object doCreateEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, Type expectedType, Type[] parameterTypes, Object[] initargs) {
			Assertion.melsabexAssert(plugin != null);

			// The class name comes from the plugin itself. The lower layer asserts that it is
			// non-null.
			System.String className = plugin.IPlugin_getEntryPointClassName();
			return doCreateClass(feedback, localizer, plugin, expectedVersion, expectedType, className, parameterTypes, initargs);
		}

		/// <summary>
		/// Does a real job of creating the specified class, with the specified expected
		/// version number * and expected type. No action is taken if the fPlugin's actual
		/// version doesn't match the specified value or if the fPlugin does not conform
		/// to the expected type, but passing the specified arguments in the constructor;
		/// see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// </summary>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getOwningExtension()">IPlugin.IPlugin_getOwningExtension()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><code>java.lang.Class.getConstructor(java.lang.Class[])</code></a>"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		private static Object doCreateClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, Type expectedType, System.String className, Type[] parameterTypes, Object[] initargs) {
			System.Object newInstance = null;
			// Returns null when the version, the load or the type check fails. Each of those
			// failures has already been reported to feedback.
			System.Type pluginClass = doLoadClass(feedback, localizer, plugin, expectedVersion, className, expectedType);
			if (pluginClass != null) {
				// Construction happens only for a class that passed every check. Its failures are
				// logged, not thrown, so the caller only ever sees null.
				newInstance = createNewInstance(feedback, localizer, plugin, pluginClass, parameterTypes, initargs);
			}

			return newInstance;
		}


		/// <summary>
		/// Load the <i>Entry Point Class</i> from the specified plugin, without checking
		/// the fPlugin's version number or test the specified fPlugin against an expected type.
		/// </summary>
		/// <returns>
		/// The loaded plugin class, or <code> null</code> if some unexpected
		/// issue happened.
		/// </returns>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		public static System.Type loadEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin) {
			return doLoadEntryPointClass(feedback, localizer, plugin, kNoExpectedVersion, kNoExpectedType, null);
		}

		/// <summary>
		/// Load the <i>Entry Point Class</i> from the specified plugin, with the specified
		/// expected version number. No action is taken if the plugin's actual version doesn't
		/// match the specified value.
		/// </summary>
		/// <returns>
		///  The loaded plugin class, or <code> null</code> if some unexpected issue
		/// happened.
		/// </returns>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		public static System.Type loadEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion) {
			Assertion.melsabexAssert(expectedVersion >= 0);

			// Passes null as the type, which is the same value as kNoExpectedType, so no type
			// check is made.
			return doLoadEntryPointClass(feedback, localizer, plugin, expectedVersion, null, null);
		}

		/// <summary>
		/// Load the <i>Entry Point Class</i> from the specified plugin, without checking the
		/// fPlugin's version number, but testing the specified fPlugin against the specified
		/// expected type. No action is taken if the fPlugin does not conform to the
		/// expected type.
		/// </summary>
		/// <returns>
		/// The loaded plugin class, or <code> null</code> if some unexpected issue
		/// happened.
		/// </returns>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#isAssignableFrom%28java.lang.Class%29">java.lang.Class.isAssignableFrom(java.lang.Class)</seealso>
		public static System.Type loadEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, System.Type expectedType) {
			Assertion.melsabexAssert(expectedType != null);

			return doLoadEntryPointClass(feedback, localizer, plugin, kNoExpectedVersion, expectedType, null);
		}

		/// <summary>
		/// Load the specified plugin, with the specified expected version number and expected
		/// type. No action is taken if the fPlugin's actual version doesn't match the specified
		/// value or if the fPlugin does not conform to the expected type.
		/// </summary>
		/// <returns>
		/// The loaded plugin class, or <code> null</code> if some unexpected issue
		/// happened.
		/// </returns>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#isAssignableFrom%28java.lang.Class%29">java.lang.Class.isAssignableFrom(java.lang.Class)</seealso>
		public static System.Type loadEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, System.Type expectedType) {
            // Forwards with no validation channel, so failures are reported only through feedback.
            return loadEntryPointClass(feedback, localizer, plugin, expectedVersion, expectedType, null /* no validation feedback channel */);
        }

        /// <summary>
        /// This overload also mirrors load failures to validationFeedbackChannel when it is
        /// non-null. Version and type mismatches go only to feedback.
        /// </summary>
        public static System.Type loadEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion,
									  System.Type expectedType,
									  IValidationFeedbackChannel validationFeedbackChannel)
		{
			Assertion.melsabexAssert(expectedVersion >= 0);
			Assertion.melsabexAssert(expectedType != null);

			return doLoadEntryPointClass(feedback, localizer, plugin, expectedVersion, expectedType, validationFeedbackChannel);
		}

		/// <summary>
		/// Does a real job of creating the <i>Entry Point Class</i> from the specified plugin,
		/// with the specified expected version number and expected type. No action is taken
		/// if the fPlugin's actual version doesn't match the specified value or if the fPlugin
		/// does not conform to the expected type.
		/// </summary>
		/// <returns>
		/// The loaded plugin class, or <code> null</code> if some unexpected issue
		/// happened.
		/// </returns>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getNamespace()">IPlugin.IPlugin_getNamespace()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#isAssignableFrom%28java.lang.Class%29">java.lang.Class.isAssignableFrom(java.lang.Class)</seealso>
		private static System.Type doLoadEntryPointClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, System.Type expectedType, IValidationFeedbackChannel validationFeedbackChannel){
			Assertion.melsabexAssert(plugin != null);

			// Reads the entry point class name from the plugin. The plugin must therefore be
			// non-null, which the line above asserts.
			return doLoadClass(feedback, localizer, plugin, expectedVersion, plugin.IPlugin_getEntryPointClassName(), expectedType, validationFeedbackChannel);
		}

		/// <summary>
		/// Does a real job of loading the specified class, without checking the fPlugin's
		/// version number or test the specified fPlugin against an expected type.
		/// </summary>
		/// <returns>
		/// The loaded plugin class, or <code> null</code> if some unexpected issue
		/// happened.
		/// </returns>
		/// <seealso cref="#AExtensionFactory">AExtensionFactory</seealso>
		/// <seealso cref="IPlugin.IPlugin_getOwningExtension()">IPlugin.IPlugin_getOwningExtension()</seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#isAssignableFrom%28java.lang.Class%29">java.lang.Class.isAssignableFrom(java.lang.Class)</seealso>
		private static System.Type doLoadClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, System.String className, System.Type expectedType){
			return doLoadClass(feedback, localizer, plugin, expectedVersion, className, expectedType, null);
		}

		/* For validations only */
		private static System.Type doLoadClass(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion, System.String className, System.Type expectedType, IValidationFeedbackChannel validationFeedbackChannel)
		{
			Assertion.melsabexAssert(plugin != null);
			Assertion.melsabexAssert(className != null);

			System.Type returnedClass = null;
			// Short-circuit: with the sentinel value, isExpectedVersion is never called, so
			// nothing is logged for an unchecked version. On a mismatch, null is returned without
			// any attempt to load.
			if (expectedVersion == kNoExpectedVersion || isExpectedVersion(feedback, localizer, plugin, expectedVersion)) {
				try {
					// Loading goes through the owning extension's class loader, not the caller's,
					// so the class is resolved against that extension's dependencies.
					ClassLoaderGlue cl = plugin.IPlugin_getOwningExtension().IExtension_getClassLoader();
					returnedClass = cl.loadClass(className);

					// The type check runs only after a successful load. A class that does not
					// conform is discarded and null is returned, with the error already logged by
					// isExpectedType.
					if (expectedType != kNoExpectedType && !isExpectedType(feedback, localizer, plugin, returnedClass, expectedType)) {
						returnedClass = null;
					}
				} catch (TypeLoadException e) {
					// Format arguments appear in reverse order: {0} is the source, {1} the
					// extension name, {2} the plugin name, {3} the class name and {4} the
					// exception message.
					System.String logMsg = System.String.Format("Could not find entry point class {3} for plugin \"{2}\" in extension \"{1}\" loaded from \"{0}\" {4}",
						plugin.IPlugin_getOwningExtension().IExtension_getSource(),
						plugin.IPlugin_getOwningExtension().IExtension_getName(),
						plugin.IPlugin_getName(),
						className,
						e.Message);

					// For LitleInfo class, when vm don't support WebSocket (version lower than 4.5)
					if (className.Contains("websocket.WebSocketFactory") || className.Contains("websocket.SSLWebSocketFactory"))
					{
						System.String logInfo = System.String.Format("Expected class loading issue for class {0}. WebSocket Connection is not supported below .NET 4.5.", className);
                        // whenever java logs a problem, we should log it to visorw, so that it will be printed to agent.log file
                        feedback.log(SeverityLevel.WARN, logInfo);
						// The validation channel is optional. It is null on every path except the
						// validation overload.
						if (validationFeedbackChannel != null)
						{
							// This expected case is reported to the validation channel as info,
							// with no exception attached.
							validationFeedbackChannel.info(logInfo);
						}
					}
					else
					{
                        // whenever java logs a problem, we should log it to visorw, so that it will be printed to agent.log file
                        feedback.error(logMsg);
						if (validationFeedbackChannel != null)
						{
							// Unlike the warning branch above, the error path passes the exception
							// itself along.
							validationFeedbackChannel.error(logMsg, e);
						}
					}
				}
			}

			return returnedClass;
		}

		/// <summary>
		/// Test if the specified fPlugin has the expected version number. A feedback
		/// is logged if the test fails.
		/// </summary>
		public static bool isExpectedVersion(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, int expectedVersion){
			// Exact equality is required, so a newer plugin version fails the check just as an
			// older one does.
			bool isExpectedVersion = plugin.IPlugin_getVersion() == expectedVersion;
			if (!isExpectedVersion) {
				// by default an error is logged (for finteractive console)
				feedback.error(localizer.IStringLocalizer_getFormattedLocalizedString("Extension_Unexpected_Plugin_Version_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName(), System.Convert.ToString(expectedVersion), System.Convert.ToString(plugin.IPlugin_getVersion())));
			}
			return isExpectedVersion;
		}

		/// <summary>
		/// Test if the specified <code> fPluginClass</code> is assignable to the specified
		/// <code> expectedType</code>. A feedback is logged if the test fails.
		/// </summary>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#isAssignableFrom%28java.lang.Class%29">java.lang.Class.isAssignableFrom(java.lang.Class)</a>"><i><code>java.lang.Class.isAssignableFrom(java.lang.Class)</code></i></a></seealso>
		public static bool isExpectedType(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, System.Type pluginClass, System.Type expectedType) {
			// using isInstance() would requires an instance of the specified fPluginClass
			bool isInstance = expectedType.IsAssignableFrom(pluginClass);
			if (!isInstance) {
				// by default an error is logged (for finteractive console)
				feedback.error(localizer.IStringLocalizer_getFormattedLocalizedString("Extension_Class_Is_Not_Expected_Type_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName(), pluginClass.FullName, expectedType.FullName));
			}
			return isInstance;
		}

		/// <summary>
		/// Create a new instance of the specified <code> fPluginClass</code>, with a
		/// default construction. A feedback is logged if the test fails.
		/// </summary>
		public static System.Object createNewInstance(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, System.Type pluginClass){
			// Null types and null arguments mean the parameterless constructor is used with no
			// arguments.
			return createNewInstance(feedback, localizer, plugin, pluginClass, null, null);
		}

		/// <summary>
		/// Create a new <code> fPluginClass</code> with the specified arguments;
		/// see <code><i>XXX</i>.class.getConstructor(<i>parameterTypes</i>)</code>.
		/// A feedback is logged if the test fails.
		/// </summary>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/Class.html#getConstructor%28java.lang.Class[]%29"><i><code>java.lang.Class.getConstructor(java.lang.Class[])</code></i></a></seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/reflect/Constructor.html#newInstance%28java.lang.Object[]%29"><i><code>java.lang.reflect.Constructor.newInstance(java.lang.Object[])</code></i></a></seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/IllegalAccessException.html"><i><code>java.lang.IllegalAccessException</code></i></a></seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/IllegalArgumentException.html"><i><code>java.lang.IllegalArgumentException</code></i></a></seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/InstantiationException.html"><i><code>java.lang.InstantiationException</code></i></a></seealso>
		/// <seealso cref="<a href="http://java.sun.com/j2se/1.4.1/docs/api/java/lang/reflect/InvocationTargetException.html"><i><code>java.lang.reflect.InvocationTargetException</code></i></a></seealso>
		public static System.Object createNewInstance(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IPlugin plugin, System.Type pluginClass, Type[] parameterTypes, Object[] initargs) {
			System.Object newInstance = null;
			try {
				// (Class.getConstructor() handles NoSuchMethodException and SecurityException)
				System.Reflection.ConstructorInfo constructor = ClassGlue.getConstructor(pluginClass, parameterTypes);
				// (Constructor.newInstance() handles
				// IllegalAccessException, InstantiationException, InvocationTargetException, IllegalArgumentException)
				newInstance = constructor.Invoke(initargs);
			} catch (System.Exception e) {
				// ClassNotFoundException, NoSuchMethodException, InstantiationException, IllegalAccessException, IllegalArgumentException, InvocationTargetException, SecurityException
				// by default an error is logged (for finteractive console)
				feedback.error(localizer.IStringLocalizer_getFormattedLocalizedString("Extension_Create_New_Instance_Failed_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName(), pluginClass.FullName));
				// The summary goes out as an error and the full exception only at verbose level.
				feedback.verbose(e);
			}
			// Null whenever lookup or construction failed.
			return newInstance;
		}
	}
	/// <summary>
	/// This exception is thrown by <code> IExtensionProxyWrapper</code>
	/// when the extension has been found but could not be loaded,
	/// due to incompatible dependencies or sub-dependencies.</summary>
	public class UnresolvedExtensionException : System.Exception {
		/// <summary>
		/// This field is not used by .NET serialization.
		/// </summary>
		private const long serialVersionUID = 5925484111136441547L;

		/// <summary>
		/// The message is expected to be already localized. It is passed straight to the base
		/// Exception.
		/// </summary>
		public UnresolvedExtensionException(System.String localizedMessage) : base(localizedMessage){
		}
	}
	/// <summary>This exception is thrown by <code> AManifestParser</code>
	/// when the extension has been found and all its dependencies could be
	/// resolved, but the extension itself turns out to be invalid.</summary>
	public class InvalidExtensionException : ALocalizableException {
		/// <summary>
		/// This field is not used by .NET serialization.
		/// </summary>
		private const long serialVersionUID = -5022879113749109353L;
		public InvalidExtensionException(ILocalizableMessage message) : base(message){
		}
		/// <summary>
		/// Carries a separate internal message for logs and a localizable message for users.
		/// </summary>
		public InvalidExtensionException(string internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage){
		}
		/// <summary>
		/// Preserves the underlying cause alongside the two messages.
		/// </summary>
		public InvalidExtensionException(string internalMessage, Exception cause, ILocalizableMessage userMessage) : base(internalMessage, cause, userMessage){
		}
	}
}

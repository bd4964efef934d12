/*
 * Loads transformer plugins from the agent's extension administrator, keeps them in lists sorted
 * by ascending order, and runs them over class bytes, method bytes and assemblies. The constructor
 * fills the lists once: class transformers first, then assembly transformers. A class transformer
 * that also implements IMethodTransformer goes into the method list as well. Each register method
 * builds a new sorted list under the instance lock and swaps the field, so a caller that took the
 * old list keeps iterating an unchanged snapshot. Class and method transformation chain each
 * transformer's output into the next, while assembly transformers each get the same assembly id
 * and path.
 */
using System;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.classfile;
using com.melsabex.util.adt;
using com.melsabex.util.@extension;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.transformer
{
    /// <summary>
    /// The agent side administrator of all class file and method transformations.
    /// </summary>
    public sealed class TransformerAdministrator
    {
        /// <summary>
        /// Extension type that indicates a class transformer
        /// </summary>
        private const string kTransformerPluginType = "transformer";

        /// <summary>
        /// Extension type that indicates an assembly transformer
        /// </summary>
        private const string kAssemblyTransformerPluginType = "assemblytransformer";

        /// <summary>
        /// The value passed to ExtensionUtilities.loadEntryPointClass as compatibility integer
        /// </summary>
        private const int kCurrentTransformerPluginVersion = 2;

        /// <summary>
        /// The key in a plugin's attributes that holds the transformer order
        /// </summary>
        private const string kTransformerOrderKey = "Order";

        /// <summary>
        /// The default order of transformers when no parameter is given
        /// </summary>
        private const int kDefaultTransformerOrder = 0;
        /// <summary>
        /// Constructor signature every plugin entry point class must have: one IAgent parameter,
        /// which receives an adapter rather than the raw agent.
        /// </summary>
        private static readonly Type[] kTransformerConstructorParameterTypes = new Type[] { typeof(IAgent) };
        /// <summary>
        /// Static and volatile, so it is shared by every administrator and read without taking the
        /// instance lock; it only gates the warnings in getDynamicInstrumentationTransformer.
        /// </summary>
        private static volatile bool sTransformerRequired = true;

        /// <summary>
        /// Whether a transformer is required in order to use Introscope.
        /// </summary>
        public static void setTransformerRequired(bool required)
        {
            sTransformerRequired = required;
        }

        /// <summary>
        /// The agent the plugins were loaded from; feedback and localized messages are all reached
        /// through it.
        /// </summary>
        private IAgent fAgent;
        /// <summary>
        /// Class transformers, sorted by ascending order; replaced whole by registerTransformer and
        /// unregisterTransformer.
        /// </summary>
        private ListGlue fTransformers;
        /// <summary>
        /// Method transformers, sorted by ascending order; may hold the same objects as the class
        /// list when a plugin implements both interfaces.
        /// </summary>
        private ListGlue fMethodTransformers;
        /// <summary>
        /// Set once under the lock so the "no transformers configured" warning is logged at most
        /// once per administrator.
        /// </summary>
        private bool fHasWarnedAboutNoConfiguredTransformers;
        /// <summary>
        /// Assembly transformers, sorted by ascending order and swapped whole by
        /// registerAssemblyTransformer.
        /// </summary>
        private ListGlue fAssemblyTransformers;

        /// <summary>
        /// Pairs a transformer with its plugin name and order so the three lists can be sorted and
        /// errors can name the transformer.
        /// </summary>
        private sealed class TransformerEntry : IComparable
        {
            private string fName;
            private int fOrder;
            private Object fTransformer;

            /// <summary>
            /// The transformer is kept as Object because one entry type serves all three lists; the
            /// typed getters cast it back.
            /// </summary>
            public TransformerEntry(string name, int order, Object transformer)
            {
                this.fName = name;
                this.fOrder = order;
                this.fTransformer = transformer;
            }

            public string getName()
            {
                return fName;
            }

            /// <summary>
            /// The cast throws if the entry holds something that is not a ClassFileTransformer, so
            /// only call it on entries from the class list.
            /// </summary>
            public ClassFileTransformer getClassTransformer()
            {
                return (ClassFileTransformer)getTransformer();
            }

            /// <summary>
            /// Only valid for entries from the method list, where every object was registered as an
            /// IMethodTransformer.
            /// </summary>
            public IMethodTransformer getMethodTransformer()
            {
                return (IMethodTransformer)getTransformer();
            }

            public Object getTransformer()
            {
                return fTransformer;
            }

            public int CompareTo(Object o)
            {
                // The difference is negative when this entry has the lower order, so sorting puts
                // it first; for orders 3 and 7 it returns -4.
                TransformerEntry other = (TransformerEntry)o;

                // note that we sort lowest to highest
                return fOrder - other.fOrder;
            }
        }

        /// <summary>
        /// All three lists start empty before any loading, so the getters never return null even
        /// when no plugin loads.
        /// </summary>
        public TransformerAdministrator(IAgent agent)
        {
            fAgent = agent;
            fTransformers = CollectionsGlue.EMPTY_LIST;
            fMethodTransformers = CollectionsGlue.EMPTY_LIST;
            fHasWarnedAboutNoConfiguredTransformers = false;
            fAssemblyTransformers = CollectionsGlue.EMPTY_LIST;

            // Class plugins load before assembly plugins; transformers with equal order keep their
            // registration sequence only if the sort does.
            loadTransformerPlugins(agent);
            loadOSGiPlugins(agent);
            loadAssemblyTransformerPlugins(agent);
        }

        private IAgent getAgent()
        {
            return fAgent;
        }

        // --------
        // HELPERS
        // --------

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return getAgent().IAgent_getModuleFeedback();
        }

        private IStringLocalizer getStringLocalizer()
        {
            return getAgent().IAgent_getStringLocalizer();
        }


        // -----------------------------
        // REGISTERING + LOOKING UP
        // -----------------------------

        /// <summary>
        ///  Let the plugin Extensions contribute transformers
        /// </summary>
        /// <param name="agent"></param>
        private void loadTransformerPlugins(IAgent agent)
        {
            // Asserted rather than null-checked; if the administrator is null the lookup below
            // throws.
            ExtensionAdministrator extensionAdmin = agent.IAgent_getExtensionAdministrator();
            Assertion.melsabexAssert(extensionAdmin != null);
            // Each plugin of type "transformer" is loaded in turn; one that fails to build is
            // skipped and the rest still load.
            IPlugin[] plugins = extensionAdmin.getAgentPluginsByType(kTransformerPluginType);
            for (int i = 0; i < plugins.Length; ++i)
            {
                loadTransformerPlugin(agent, plugins[i]);
            }
        }

        private void loadOSGiPlugins(IAgent agent)
        {
        }

        /// <summary>
        ///  Let the plugin Extensions contribute assembly transformers
        /// </summary>
        /// <param name="agent"></param>
        private void loadAssemblyTransformerPlugins(IAgent agent)
        {
            ExtensionAdministrator extensionAdmin = agent.IAgent_getExtensionAdministrator();
            Assertion.melsabexAssert(extensionAdmin != null);
            IPlugin[] plugins = extensionAdmin.getAgentPluginsByType(kAssemblyTransformerPluginType);
            for (int i = 0; i < plugins.Length; ++i)
            {
                loadAssemblyTransformerPlugin(agent, plugins[i]);
            }
        }

        private void loadAssemblyTransformerPlugin(IAgent agent, IPlugin plugin)
        {
            // A null here means the entry point class could not be loaded or built; the reason is
            // already logged, so the plugin is dropped.
            AssemblyFileTransformer transformer = createAssemblyTransformer(agent, plugin);
            if (transformer != null)
            {
                // Read from the plugin's "Order" attribute; lower values run earlier.
                int order = getOrderParameter(plugin);
                if (transformer != null)
                {
                    registerAssemblyTransformer(plugin.IPlugin_getName(), order, transformer);
                }
                // Logged only at verbose level, naming the owning extension and the plugin.
                agent.IAgent_getModuleFeedback().verbose(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transformer_Plugin_Registered_Message", plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()));
            }
        }

        /// <summary>
        /// Mirrors createTransformer but expects an AssemblyFileTransformer entry point; every
        /// failure is logged and yields null.
        /// </summary>
        private AssemblyFileTransformer createAssemblyTransformer(IAgent agent, IPlugin plugin)
        {
            // Version 2 and the expected base type are passed on; a null result skips construction
            // altogether.
            Type instanceClass = ExtensionUtilities.loadEntryPointClass(agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), plugin, kCurrentTransformerPluginVersion, typeof(AssemblyFileTransformer));
            if (instanceClass != null)
            {
                try
                {
                    // The extension's own localizer is obtained with the agent's localizer passed
                    // in, so the plugin's messages resolve against its extension.
                    IStringLocalizer localizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(agent.IAgent_getStringLocalizer());
                    // The plugin is built with this adapter, not the agent itself, so it sees the
                    // extension-specific localizer.
                    IAgent agentAdapter = AgentAdapter.createAdapter(agent, localizer);
                    System.Reflection.ConstructorInfo constructor = ClassGlue.getConstructor(instanceClass, kTransformerConstructorParameterTypes);
                    // Reflection wraps any exception the constructor throws in a
                    // TargetInvocationException, handled just below.
                    return (AssemblyFileTransformer)constructor.Invoke(new object[] { agentAdapter });
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    // GetBaseException unwraps to the innermost exception, so a plugin's own
                    // exception is found even if wrapped several times.
                    Exception cause = e.GetBaseException();
                    // A plugin that declines to run is logged at debug level only; any other
                    // constructor failure is reported as an error.
                    if (cause is AssemblyFileTransformerShouldNotRunException)
                    {
                        agent.IAgent_getModuleFeedback().debug(cause);
                    }
                    else
                    {
                        getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instanceClass.FullName));
                        agent.IAgent_getModuleFeedback().verbose(cause);
                    }
                }
                catch (MissingMethodException)
                {
                    // Reached when no constructor taking IAgent exists; the same message is used
                    // for a security refusal below.
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instanceClass.FullName));
                }
                catch (System.Security.SecurityException)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instanceClass.FullName));
                }
                catch (Exception e)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instanceClass.FullName));
                    agent.IAgent_getModuleFeedback().verbose(e);
                }
            }
            // Reached after any caught failure as well as when the class did not load.
            return null;
        }

        /// <summary>
        /// Called by the Agent to install a new Assembly Transformer.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="order"></param>
        /// <param name="transformer"></param>
        public void registerAssemblyTransformer(string name, int order, AssemblyFileTransformer transformer)
        {
            // The new list is built and sorted off to the side and then assigned, so readers of
            // the old reference never see a half-sorted list.
            lock (this)
            {
                ListGlue newTransformers = new ArrayListGlue();
                newTransformers.addAll(fAssemblyTransformers);
                newTransformers.add(new TransformerEntry(name, order, transformer));
                // Sorting uses TransformerEntry.CompareTo, placing lower order values first.
                CollectionsGlue.sort(newTransformers);
                fAssemblyTransformers = newTransformers;
            }
        }

        /// <summary>
        /// The lock only guards reading the reference; the returned list is a snapshot that later
        /// registrations do not change.
        /// </summary>
        private ListGlue getAssemblyTransformers()
        {
            lock (this)
            {
                return fAssemblyTransformers;
            }
        }

        /// <summary>
        /// Every assembly transformer receives the same id and path in order; nothing is passed
        /// from one to the next.
        /// </summary>
        public void transformAssembly(int assemblyID, string assemblyPath)
        {
            ListGlue transformers = getAssemblyTransformers();
            if (!transformers.isEmpty())
            {
                for (int i = 0; i < transformers.size(); ++i)
                {
                    TransformerEntry entry = (TransformerEntry)transformers.getValue(i);
                    doTransformAssembly(entry.getName(), (AssemblyFileTransformer)entry.getTransformer(), assemblyID, assemblyPath);
                }
            }
        }

        /// <summary>
        /// Any exception is logged with the transformer name, assembly id and path, and the loop in
        /// transformAssembly goes on to the next transformer.
        /// </summary>
        private void doTransformAssembly(string transformerName, AssemblyFileTransformer transformer, int assemblyID, string assemblyPath)
        {
            try
            {
                transformer.transform(assemblyID, assemblyPath);
            }
            catch (Exception e)
            {
                getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Method_Transformer_Transform_Error_Message", transformerName, Convert.ToString(assemblyID), assemblyPath));
                getModuleFeedback().verbose(e);
            }
        }

        /// <summary>
        /// Called by extensions and the agent to install new Transformers
        /// </summary>
        /// <param name="name"></param>
        /// <param name="order"></param>
        /// <param name="transformer"></param>
        public void registerTransformer(string name, int order, ClassFileTransformer transformer)
        {
            // Called both from plugin loading and from outside; the copy-and-swap keeps running
            // transformClass calls on their own snapshot.
            lock (this)
            {
                ListGlue newTransformers = new ArrayListGlue();
                newTransformers.addAll(fTransformers);
                newTransformers.add(new TransformerEntry(name, order, transformer));
                CollectionsGlue.sort(newTransformers);
                fTransformers = newTransformers;
            }
        }

        /// <summary>
        /// Registers the class transformer, then wires the optional extra roles the same object may
        /// play.
        /// </summary>
        private void loadTransformerPlugin(IAgent agent, IPlugin plugin)
        {
            ClassFileTransformer transformer = createTransformer(agent, plugin);
            if (transformer != null)
            {
                int order = getOrderParameter(plugin);
                registerTransformer(plugin.IPlugin_getName(), order, transformer);
                // The same object and order go into the method list, so it is called for both
                // classes and methods.
                if (transformer is IMethodTransformer)
                {
                    registerMethodTransformer(plugin.IPlugin_getName(), order, (IMethodTransformer)transformer);
                }
                // Instrumentation acceptors get the class loader of this administrator's type
                // before any setInstrumentation call.
                if (transformer is IInstrumentationAcceptor)
                {
                    ((IInstrumentationAcceptor)transformer).setAgentClassLoader(ClassGlue.getClassLoader(GetType()));
                }
                agent.IAgent_getModuleFeedback().verbose(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transformer_Plugin_Registered_Message", plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()));
            }
        }

        /// <summary>
        /// Same construction path as createAssemblyTransformer, but for ClassFileTransformer entry
        /// points; all failures are logged and return null.
        /// </summary>
        private ClassFileTransformer createTransformer(IAgent agent, IPlugin plugin)
        {
            // Returns null if the plugin's entry point class cannot be loaded for version 2 or is
            // not a ClassFileTransformer.
            Type instanceClass = ExtensionUtilities.loadEntryPointClass(agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), plugin, kCurrentTransformerPluginVersion, typeof(ClassFileTransformer));
            if (instanceClass != null)
            {
                try
                {
                    IStringLocalizer localizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(agent.IAgent_getStringLocalizer());
                    IAgent agentAdapter = AgentAdapter.createAdapter(agent, localizer);
                    System.Reflection.ConstructorInfo constructor = ClassGlue.getConstructor(instanceClass, kTransformerConstructorParameterTypes);
                    return (ClassFileTransformer)constructor.Invoke(new object[] { agentAdapter });
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    // A ClassFileTransformerShouldNotRunException from the constructor is treated
                    // as a quiet opt-out and logged at debug level.
                    Exception cause = e.GetBaseException();
                    if (cause is ClassFileTransformerShouldNotRunException)
                    {
                        agent.IAgent_getModuleFeedback().debug(cause);
                    }
                    else
                    {
                        getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instanceClass.FullName));
                        agent.IAgent_getModuleFeedback().verbose(cause);
                    }
                }
                catch (MissingMethodException)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instanceClass.FullName));
                }
                catch (System.Security.SecurityException)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instanceClass.FullName));
                }
                catch (Exception e)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instanceClass.FullName));
                    agent.IAgent_getModuleFeedback().verbose(e);
                }
            }
            return null;
        }

        /// <summary>
        /// Missing or unparseable "Order" attributes both fall back to 0; "10" gives 10, "ten"
        /// gives 0.
        /// </summary>
        private int getOrderParameter(IPlugin plugin)
        {
            IStringDictionaryReader attributes = plugin.IPlugin_getAttributes();
            // A null value means the plugin has no "Order" attribute.
            string order = attributes.getValue(kTransformerOrderKey);
            if (order != null)
            {
                try
                {
                    // A FormatException from parsing is swallowed so the default is used instead.
                    return IntegerGlue.parseInt(order);
                }
                catch (FormatException)
                {
                }
            }
            return kDefaultTransformerOrder;
        }

        /// <summary>
        /// Same copy, sort and swap as registerTransformer, but for the method list read by
        /// transformMethod.
        /// </summary>
        public void registerMethodTransformer(string name, int order, IMethodTransformer transformer)
        {
            lock (this)
            {
                ListGlue newTransformers = new ArrayListGlue();
                newTransformers.addAll(fMethodTransformers);
                newTransformers.add(new TransformerEntry(name, order, transformer));
                CollectionsGlue.sort(newTransformers);
                fMethodTransformers = newTransformers;
            }
        }

        /// <summary>
        /// Returns the current snapshot; callers iterate it without holding the lock.
        /// </summary>
        private ListGlue getTransformers()
        {
            lock (this)
            {
                return fTransformers;
            }
        }

        private ListGlue getMethodTransformers()
        {
            lock (this)
            {
                return fMethodTransformers;
            }
        }

        /// <summary>
        /// Shared by class, method and instrumentation paths, so whichever finds an empty list
        /// first triggers the only warning.
        /// </summary>
        private void warnAboutNoConfiguredTransformers()
        {
            lock (this)
            {
                // Checked and set inside the lock so two threads cannot both log the warning.
                if (!fHasWarnedAboutNoConfiguredTransformers)
                {
                    fHasWarnedAboutNoConfiguredTransformers = true;
                    getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Transformer_No_Transformers_Configured_Message"));
                }
            }
        }

        // ---------------
        // TRANSFORMATION
        // ---------------


        /// <summary>
        /// Runs all registered class transformers over the class bytes; returns null when nothing changed.
        /// </summary>
        /// <param name="classLoaderIsAvailable"></param>
        /// <param name="loader"></param>
        /// <param name="className"></param>
        /// <param name="classBeingRedefined"></param>
        /// <param name="protectionDomain"></param>
        /// <param name="classBytes"></param>
        /// <returns></returns>
        public sbyte[] transformClass(bool classLoaderIsAvailable, ClassLoaderGlue loader, string className, Type classBeingRedefined, ProtectionDomainGlue protectionDomain, sbyte[] classBytes)
        {
            // Kept separate from classBytes so the end can compare references to tell if any
            // transformer returned a different array.
            sbyte[] inputBytes = classBytes;
            ListGlue transformers = getTransformers();
            if (!transformers.isEmpty())
            {
                for (int i = 0; i < transformers.size(); ++i)
                {
                    TransformerEntry entry = (TransformerEntry)transformers.getValue(i);
                    // Each transformer gets the previous output; with orders -1 and 5, the -1
                    // transformer runs first and the 5 transformer sees its result.
                    inputBytes = doTransformClass(entry.getName(), entry.getClassTransformer(), classLoaderIsAvailable, loader, className, classBeingRedefined, protectionDomain, inputBytes);
                }
            }
            else
            {
                warnAboutNoConfiguredTransformers();
            }
            // Reference comparison only: a transformer that edits the array in place and returns
            // it, or returns null, leaves this equal to classBytes and yields null.
            if (inputBytes != classBytes)
            {
                return inputBytes;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shields the chain from one transformer: an exception or a null result passes the
        /// incoming bytes on unchanged.
        /// </summary>
        private sbyte[] doTransformClass(string transformerName, ClassFileTransformer transformer,
                                        bool classLoaderIsAvailable, ClassLoaderGlue loader,
                                        string className, Type classBeingRedefined, ProtectionDomainGlue protectionDomain,
                                        sbyte[] classBytes)
        {
            sbyte[] result = null;
            try
            {
                // If this throws, result stays null and the incoming bytes are returned below.
                result = transformer.transform(classLoaderIsAvailable, loader, className, classBeingRedefined, protectionDomain, classBytes);
            }
            catch (Exception e)
            {
                getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transformer_Transform_Error_Message", transformerName, className));
                getModuleFeedback().verbose(e);
            }
            // A null result means "no change", so the previous bytes keep flowing down the chain.
            if (result != null)
            {
                return result;
            }
            else
            {
                return classBytes;
            }
        }

        /// <summary>
        /// Works like transformClass over the method list: outputs are chained in order, and null
        /// is returned when the final array is the same reference as methodBytes.
        /// </summary>
        public sbyte[] transformMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes, Object contextCallback)
        {
            // call into MethodTransformers
            sbyte[] inputBytes = methodBytes;
            ListGlue transformers = getMethodTransformers();
            if (!transformers.isEmpty())
            {
                for (int i = 0; i < transformers.size(); ++i)
                {
                    TransformerEntry entry = (TransformerEntry)transformers.getValue(i);
                    // The context callback is passed unchanged to every method transformer.
                    inputBytes = doTransformMethod(entry.getName(), entry.getMethodTransformer(), modeledClass, modeledMethod, inputBytes, contextCallback);
                }
            }
            else
            {
                warnAboutNoConfiguredTransformers();
            }
            // Returning null tells the caller no transformer produced a new array.
            if (inputBytes != methodBytes)
            {
                return inputBytes;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An exception is logged with the transformer, class and method names; the incoming bytes
        /// are then returned so the chain continues.
        /// </summary>
        private sbyte[] doTransformMethod(string transformerName, IMethodTransformer transformer, IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes, Object contextCallback)
        {
            sbyte[] result = null;
            try
            {
                result = transformer.transform(modeledClass, modeledMethod, methodBytes, contextCallback);
            }
            catch (Exception e)
            {
                // The class name is printed with container and package, the method by its plain
                // name.
                getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Method_Transformer_Transform_Error_Message", transformerName, modeledClass.getClassName().getContainerAndPackageAndNameString(), modeledMethod.getMethodName().getNameString()));
                getModuleFeedback().verbose(e);
            }
            if (result != null)
            {
                return result;
            }
            else
            {
                return methodBytes;
            }
        }

        /// <summary>
        /// Forwards the instrumentation object and callback to every class transformer that accepts
        /// it, in order.
        /// </summary>
        public void setInstrumentation(Object instrumentation, OnInstrumentationAcceptedCallback callback)
        {
            ListGlue transformers = getTransformers();
            if (!transformers.isEmpty())
            {
                for (int i = 0; i < transformers.size(); ++i)
                {
                    TransformerEntry entry = (TransformerEntry)transformers.getValue(i);
                    ClassFileTransformer transformer = entry.getClassTransformer();
                    // Transformers that do not implement IInstrumentationAcceptor are skipped
                    // silently.
                    if (transformer is IInstrumentationAcceptor)
                    {
                        ((IInstrumentationAcceptor)transformer).setInstrumentation(instrumentation, callback);
                    }
                }
            }
            else
            {
                warnAboutNoConfiguredTransformers();
            }
        }

        /// <summary>
        /// Returns the lowest-order class transformer implementing
        /// IDynamicInstrumentationTransformer, or null if none does.
        /// </summary>
        public IDynamicInstrumentationTransformer getDynamicInstrumentationTransformer()
        {
            IDynamicInstrumentationTransformer inst = null;
            ListGlue transformers = getTransformers();
            if (!transformers.isEmpty())
            {
                for (int i = 0; i < transformers.size(); ++i)
                {
                    TransformerEntry entry = (TransformerEntry)transformers.getValue(i);
                    ClassFileTransformer transformer = entry.getClassTransformer();
                    // The break means only the first match in order is used even if several
                    // qualify.
                    if (transformer is IDynamicInstrumentationTransformer)
                    {
                        inst = (IDynamicInstrumentationTransformer)transformer;
                        break;
                    }
                }
            }
            else if (sTransformerRequired)
            {
                warnAboutNoConfiguredTransformers();
            }
            // Both the empty-list warning and this one are logged only while sTransformerRequired
            // is true; otherwise a null result is silent.
            if (inst == null && sTransformerRequired)
            {
                getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Transformer_No_Dynamic_Instrumentation_Message"));
            }
            return inst;
        }

        /// <summary>
        /// Builds a new list of every class entry whose transformer is not the same reference as
        /// myTransformer, then swaps it in.
        /// </summary>
        public void unregisterTransformer(string bootstrapTransformer, int bootstrapTransformerOrder, ClassFileTransformer myTransformer)
        {
            ListGlue newList = new ArrayListGlue();
            IteratorGlue iter = fTransformers.iterator();
            while (iter.hasNext())
            {
                TransformerEntry entry = (TransformerEntry)iter.next();
                // Reference comparison, so every entry holding that exact object is removed,
                // whatever its name or order.
                if (entry.getClassTransformer() != myTransformer)
                {
                    newList.add(entry);
                }
            }
            CollectionsGlue.sort(newList);
            // Method and assembly lists are not touched, so a transformer also registered as a
            // method transformer stays in the method list.
            fTransformers = newList;
        }
    }

    /// <summary>
    /// An exception type with only a parameterless constructor; the catch blocks in this file test
    /// for the ClassFileTransformer and AssemblyFileTransformer variants, not this type.
    /// </summary>
    public class TransformerShouldNotRunException : Exception
    {
        private const long serialVersionUID = -8131376927989640819L;

        public TransformerShouldNotRunException() : base() { }
    }
}

/*
 * Declares an extension that is also a topological sort node. It names its dependencies, reports
 * its name, type, version, source, assembly and attributes, and exposes its class loader, string
 * localizer and filtered plugins.
 */
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.adt;
using com.melsabex.util.text;
using com.melsabex.util.topologicalsort;

namespace com.melsabex.util.extension
{
    public interface IExtension : ITopologicalSortNode
    {
        void IExtension_setParentClassLoader(ClassLoaderGlue loader);

        string IExtension_getName();

        System.Reflection.Assembly IExtension_getAssembly();

        string IExtension_getClassloaderKey();

        string IExtension_getType();

        int IExtension_getVersion();

        string IExtension_getSource();

        string[] IExtension_getDependencies();

        ClassLoaderGlue IExtension_getClassLoader();

        /// <summary>
        /// Takes a fallback localizer when returning the extension's own localizer.
        /// </summary>
        IStringLocalizer IExtension_getStringLocalizer(IStringLocalizer fallback);

        IPlugin[] IExtension_getFilteredPluginList(string pluginFilter);

        IStringDictionaryReader IExtension_getAttributes();
    }
}

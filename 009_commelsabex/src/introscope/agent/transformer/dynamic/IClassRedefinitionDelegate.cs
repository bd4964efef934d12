using System;
using IClassName = com.melsabex.util.classfile.IClassName;
using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;
using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;


namespace com.melsabex.introscope.agent.transformer.dynamic
{
     /// <summary> This is the Class Redefinition Delegate interface.
    /// The purpose of this delegate is to create a layer of abstraction for Redefine Classes.
    /// It is implemented by the IClassRedefinitionHelper which is an abstract class.
    /// The IClassRedefinitionHelper is implemented by JavaClassRedefinitionDelegate for JVM
    /// classes and by DotNetClassRedefinitionDelegate for .NET platform
    /// </summary>
    public interface IClassRedefinitionDelegate
    {

        /// <summary> Sees if Class Redefinition is Enabled
        /// </summary>
        /// <returns> true or false...how very neat
        /// </returns>
        bool isClassRedefinitionEnabled();

        /// <summary> Gets the repository of classes that can be redefined.
        /// </summary>
        IRedefinedClassRepository getRedefinableClassRepository();

        /// <summary> Gets the repository of redefinable classes that have tracers.
        /// </summary>
        IRedefinedClassRepository getRedefinableTracedClassRepository();

        /// <summary> Redefines a class with the current, transformable bytecode.
        /// </summary>
        /// <param name="className"> Name of the class we are redefining
        /// </param>
        /// <param name="callback"> a callback function with behavior
        /// </param>
        /// <returns> true or false on success or failure
        /// </returns>
        bool IClassRedefinitionDelegate_redefine(IClassName className, IClassRedefinitionCallback callback);

        /// <summary> Redefines all candidates for bytecode transformation in batches asynchrnously.
        /// </summary>
        bool IClassRedefinitionDelegate_redefineAllAsynchronously(IRedefinitionCallback redefinitionCallback);

        /// <summary> Redefines all candidates for bytecode transformation in batches asynchrnously.
        /// </summary>
        bool IClassRedefinitionDelegate_redefineAllAsynchronously(IRedefinitionCallback redefinitionCallback, IClassRedefinitionCallback callback);

        /// <summary> Redefines all applicable, redefinable, candidates in groups of batches in an asynchronous manner.
        /// </summary>
        bool IClassRedefinitionDelegate_redefineAllAsynchronously(IRedefinitionCallback redefinitionCallback, IRedefinedClassRepository classes, IClassRedefinitionCallback callback);

        /// <summary> 
        /// Redefines all candidates for bytecode transformation in batches asynchrnously.
        /// </summary>
        /// <param name="batchInterval">How often to retransform a large number of methods, in miliseconds.</param>
        /// <param name="batchAmount">How many methods to retransform each interval.</param>
        bool IClassRedefinitionDelegate_redefineAllAsynchronously(int batchInterval, int batchAmount);

        /// <summary> Redefines all candidates for bytecode transformation in batches asynchrnously.
        /// </summary>
        bool IClassRedefinitionDelegate_redefineAllAsynchronously(int batchInterval, int batchAmount, IClassRedefinitionCallback callback);

        /// <summary> Redefines all candidates for bytecode transformation
        /// </summary>
        bool IClassRedefinitionDelegate_redefineAll();

        /// <summary> Redefines all applicable, redefinable, candidates for bytecode transformation.
        /// </summary>
        /// <param name="callback">the callback to be called after redefining each <code>Class</code> object</param>
        /// <returns> <code>true</code> on success, <code>false</code> otherwise or when none could be redefined.
        /// </returns>
        bool IClassRedefinitionDelegate_redefineAll(IClassRedefinitionCallback callback);

        /// <summary> Redefines a class and all its descendants with the current, transformable bytecode.
        /// </summary>
        /// <param name="className">Name of the class we are redefining
        /// </param>
        /// <returns> true or false on success or failure
        /// </returns>
        bool IClassRedefinitionDelegate_redefineTree(IClassName className);

        /// <summary> Redefines a class and all its descendants with the current, transformable bytecode.
        /// </summary>
        /// <param name="className">Name of the class we are redefining
        /// </param>
        /// <param name="callback">for being notified of each class that can be redefined and is redefined
        /// </param>
        /// <returns> true or false on success or failure
        /// </returns>
        bool IClassRedefinitionDelegate_redefineTree(IClassName className, IClassRedefinitionCallback callback);

        /// <summary>Redefines all filtered <code>Class</code> that can be redefined.
        /// </summary>
        /// <param name="filteredClasses">The filter for APP classes. The APP class can be filtered by package, class and class loader info.
        /// </param>
        bool IClassRedefinitionDelegate_redefineAll(IRedefinedClassRepository filteredClasses);

        /// <summary>Redefines all filtered <code>Class</code> that can be redefined and call the callback for each redefined class.
        /// </summary>
        /// <param name="classesWithTracers">The filter for APP classes having tracers. The APP class can be filtered by package, class and class loader info.
        /// </param>
        /// <param name="callback">the callback to be called after redefining each <code>Class</code></param>
        /// <returns> <code>true</code> on success, <code>false</code> otherwise or when none could be redefined.
        /// </returns>
        /// 
        bool IClassRedefinitionDelegate_redefineAll(IRedefinedClassRepository classesWithTracers, IClassRedefinitionCallback callback);

        /// <summary>
        /// Disacitves class redefinition support
        /// </summary>
        bool IClassRedefinitionDelegate_deactivate();

        /// <summary>
        /// Performs activation of class redefinition support
        /// </summary>
        void IClassRedefinitionDelegate_activate();

        /// <summary>
        /// Find a reloadable class among the currently known classes.
        /// On .NET, it finds it only among the known assemblies.
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        System.Type getInstrumentableClass(System.String className);

        /// <summary>
        /// Find a reloadable class among the currently known classes for an assembly.
        /// </summary>
        /// <param name="className"></param>
        /// <param name="loader">only valid for .NET</param>
        /// <returns></returns>
        System.Type getInstrumentableClass(System.String className, ClassLoaderGlue loader);
    }
}

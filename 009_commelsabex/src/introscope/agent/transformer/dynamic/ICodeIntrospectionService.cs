using System;
using IClassName = com.melsabex.util.classfile.IClassName;
using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
    /// <summary>
    /// Looks up classes and methods that can be instrumented.
    /// </summary>
    public interface ICodeIntrospectionService
    {

        /// <summary> Gets all methods on a class and its superclasses
        /// </summary>
        /// <param name="focusClass">the fully qualified name of the class to look for methods
        /// </param>
        /// <param name="classMethodClassPairs">Each key is the className and each entry is composed of both the className and a method name from that
        /// class for the respective key. The filtered values for the class and the filtered method names.
        /// </param>
        void filterMethodCallsForInstrumentation(System.String focusClass, CollectionGlue classMethodClassPairs);

        /// <summary> Find a specific class given a pattern and a method name.  Useful for deep invocation tracing.
        /// 
        /// </summary>
        /// <param name="classPattern">The name or pattern of the class name.
        /// </param>
        /// <param name="methodPattern">The method to look for in the pattern.
        /// </param>
        /// <returns>Name of the class that matches criteria.
        /// </returns>
        System.String findClassWithMethod(System.String classPattern, System.String methodPattern);


        /// <summary> Gets the method names on a class with a given expression filter
        /// </summary>
        /// <param name="classPattern">the fully qualified name of the class with wildcards to look for methods
        /// </param>
        /// <param name="result">Distinct method names that exist on a class.
        /// </param>
        /// <throws>  DynamicInstrumentationException If the class name pattern is wrong </throws>

        void getMethods(System.String classPattern, CollectionGlue result);

        /// <summary> Gets the class list list filtered by assembly filter and class filter using java.util.regex expressions.
        /// </summary>
        /// <param name="packageOrAssemblyPattern">a fully qualified package name or the full path of the assembly. Patterns can be used since
        /// they are transformed into regular java expressions and java.util.regex expressions are used to match it.
        /// </param>
        /// <param name="result">Classes being returned can be assigned in this collection.
        /// </param>
        void getClasses(System.String packageOrAssemblyPattern, CollectionGlue result);

        /// <summary> Gets the class names and associated package names which match a given regular expression.
        /// </summary>
        /// <param name="result">Package or assembly names being returned can be assigned in this collection.
        /// </param>
        void getPackagesOrAssemblies(CollectionGlue result);

        /// <summary> Gets the class and method names matching criteria
        /// </summary>
        /// <param name="className">Name of the class under consideration
        /// </param>
        /// <param name="methodName">Name of the method under consideration
        /// </param>
        /// <returns> Pair containing the actual class name and the method name, wrapped in type Glue
        /// </returns>
        ClassMethodName getClassMethodName(IRedefinedClassRepository rep, System.String className, System.String methodName);
    }
}

/*
 * Adapts a reflected System.Type to the modeled-class interface. It also supplies static helpers
 * that turn types, parameter lists and attribute objects into class names or modeled classes.
 * Every class name comes from getClassName, which ReflectedModeledMethod also uses for return and
 * parameter types, so classes and method signatures share one naming scheme. An instance keeps its
 * Type and builds the name once, at construction. Its queries then read the Type again through
 * reflection or CoreCompat on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.wilyassert;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.dotnet.metadata
{
    public class ReflectedModeledClass : IModeledClass
    {
        /// <summary>
        /// DeclaredOnly leaves out inherited members; both static and instance methods are listed.
        /// </summary>
        private static readonly BindingFlags kImplementedMethodBindingFlags = BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly Type fType;
        private readonly IClassName fName;

        /// <summary>
        /// The name is computed here once and reused by getClassName(). Building it needs
        /// reflection and string work, so repeating it on every call would cost more.
        /// </summary>
        protected ReflectedModeledClass(Type type)
        {
            fType = type;
            fName = getClassName(type);
        }

        public Type getReflectedType()
        {
            return fType;
        }

        /// <summary>
        /// Two matching paths are used. If the given name object is itself a ReflectedModeledClass,
        /// its exact Type is passed to GetCustomAttributes. Otherwise every attribute's type is
        /// converted to a class name and compared with looselyMatches. In both paths inherit is
        /// false, so attributes declared only on base types are not seen.
        /// </summary>
        public bool containsAnnotation(IClassName annotationName)
        {
            if (annotationName is ReflectedModeledClass)
            {
                return fType.GetCustomAttributes(((ReflectedModeledClass)(annotationName)).getReflectedType(), false).Length > 0;
            }
            else
            {
                object[] attributes = fType.GetCustomAttributes(false);
                for (int i = 0; i < attributes.Length; i++)
                {
                    if (getClassName(attributes[i].GetType()).looselyMatches(annotationName))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public IteratorGlue getAllDeclaredMethods()
        {
            // DeclaredOnly leaves out inherited methods. GetMethods returns MethodInfo objects
            // only, so constructors and static initializers are not in this list.
            MethodInfo[] methods = fType.GetMethods(kImplementedMethodBindingFlags);
            return new ArrayListGlue(methods).iterator();
        }

        public IClassName getClassName()
        {
            return fName;
        }

        public IClassName getSuperClassName()
        {
            // Returns null when CoreCompat reports no base type. Callers must check hasSuperClass
            // or handle null.
            if (hasSuperClass())
            {
                return getClassName(CoreCompat.GetBaseType(fType));
            }
            else
            {
                return null;
            }
        }

        public bool hasSuperClass()
        {
            return CoreCompat.GetBaseType(fType) != null;
        }

        public bool inheritsDirectlyFromInterface(IClassName interfaceName)
        {
            // Type.GetInterface looks up an implemented interface by its full name string. The
            // result is true when any interface with that name is found.
            return fType.GetInterface(interfaceName.getPackageAndNameString()) != null;
        }

        public bool isInstanceOf(IClassName className)
        {
            Assertion.unimplemented("ReflectedModeledClass.isInstanceOf(IClassName) is not implemented");
            return false;
        }

        public bool isInterface()
        {
            return CoreCompat.IsInterface(fType);
        }

        public bool isValueType()
        {
            return CoreCompat.IsValueType(fType);
        }

        public bool referencesClass(IClassName referencedName)
        {
            Assertion.unimplemented("ReflectedModeledClass.referencesClass(IClassName) is not implemented");
            return true;
        }


        // static methods

        static public IModeledClass getModeledClass(Type type)
        {
            return new ReflectedModeledClass(type);
        }

        /// <summary>
        /// Builds the text "[assembly]namespace.Outer+Inner+Name" and then passes it through
        /// NameUtilities.stripGenericMarkers. For example, type Circle in namespace Geo.Shapes, in
        /// an assembly whose FullName starts "Geo, Version=", gives "[Geo]Geo.Shapes.Circle".
        /// </summary>
        static public IClassName getClassName(System.Type type)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            String assemblyName = CoreCompat.GetAssembly(type).FullName;
            // Note: We use the FullName of the assembly to compute the real (versioned) assembly name
            // In .NET, the FullName includes many irrelevant attributes, but we only want the assembly name
            // portion of the string (up to the comma if there is one, which signals the beginning of the remaining attributes)
            assemblyName = assemblyName.Substring(0, assemblyName.IndexOf(','));
            builder.Append("[").Append(assemblyName).Append("]");

            // mangle namespace if it has one (namespace will end with a dot when appended, if it exists in this case)
            if (type.Namespace != null && type.Namespace.Length > 0)
            {
                builder.Append(type.Namespace).Append(".");
            }

            // mangle enclosing class name
            Stack stack = new Stack();
            Type enclosingType = type;

            // Walks outward from the type through its declaring types while each one is a nested
            // type, and stops early if no declaring type is found. Each enclosing name is built by
            // a recursive call to getClassName.
            while (CoreCompat.IsNestedFamORAssem(enclosingType) || CoreCompat.IsNestedPrivate(enclosingType) || CoreCompat.IsNestedPublic(enclosingType))
            {
                if (enclosingType.DeclaringType == null)
                {
                    break;
                }
                stack.Push(getClassName(enclosingType.DeclaringType));
                enclosingType = enclosingType.DeclaringType;
            }

            // The walk pushed the innermost declaring type first. Popping therefore appends the
            // outermost enclosing type first, each followed by "+", before the type's own name.
            while (stack.Count > 0)
            {
                builder.Append(((IClassName)stack.Pop()).getNameString()).Append("+");
            }

            // append class name
            builder.Append(type.Name);

            return com.melsabex.util.classfile.dotnet.ClassName.getClassName(NameUtilities.stripGenericMarkers(builder.ToString()));
        }

        /// <summary>
        /// This helper and the ones below fill the array from the last index down to 0. Each result
        /// keeps the index of its input, and an empty input gives an empty array.
        /// </summary>
        static public IModeledClass[] getModeledClasses(Type[] types)
        {
            IModeledClass[] modeledClasses = new IModeledClass[types.Length];
            for (int curType = types.Length - 1; curType >= 0; curType--)
            {
                modeledClasses[curType] = new ReflectedModeledClass(types[curType]);
            }
            return modeledClasses;
        }

        static public IClassName[] getClassNames(Type[] types)
        {
            IClassName[] modeledClasses = new IClassName[types.Length];
            for (int curType = types.Length - 1; curType >= 0; curType--)
            {
                modeledClasses[curType] = getClassName(types[curType]);
            }
            return modeledClasses;
        }

        static public IModeledClass[] getModeledClasses(ParameterInfo[] parameters)
        {
            IModeledClass[] modeledClasses = new IModeledClass[parameters.Length];
            for (int curParam = parameters.Length - 1; curParam >= 0; curParam--)
            {
                modeledClasses[curParam] = getModeledClass(parameters[curParam].ParameterType);
            }
            return modeledClasses;
        }

        static public IClassName[] getClassNames(ParameterInfo[] parameters)
        {
            IClassName[] paramClasses = new IClassName[parameters.Length];
            for (int curParam = parameters.Length - 1; curParam >= 0; curParam--)
            {
                paramClasses[curParam] = getClassName(parameters[curParam].ParameterType);
            }
            return paramClasses;
        }

        /// <summary>
        /// Works on the attribute instances' runtime types, not on the attribute objects
        /// themselves. Each call creates a new ReflectedModeledClass.
        /// </summary>
        static public IModeledClass[] getModeledClasses(object[] attributes)
        {
            IModeledClass[] modeledClasses = new IModeledClass[attributes.Length];
            for (int curAttribute = attributes.Length - 1; curAttribute >= 0; curAttribute--)
            {
                modeledClasses[curAttribute] = getModeledClass(attributes[curAttribute].GetType());
            }
            return modeledClasses;
        }

        static public IClassName[] getClassNames(object[] attributes)
        {
            IClassName[] modeledClasses = new IClassName[attributes.Length];
            for (int curAttribute = attributes.Length - 1; curAttribute >= 0; curAttribute--)
            {
                modeledClasses[curAttribute] = getClassName(attributes[curAttribute].GetType());
            }
            return modeledClasses;
        }

        /// <summary>
        /// Writes nothing to the log.
        /// </summary>
        public void debugDump(PrintWriterGlue log)
        {

        }
    }

}

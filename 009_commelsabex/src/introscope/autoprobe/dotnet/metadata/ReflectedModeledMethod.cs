/*
 * Adapts a reflected method or constructor to the modeled-method interface. Names and signatures
 * are built from ReflectedModeledClass.getClassName, so parameter and return types follow the same
 * "[assembly]namespace.Name" scheme as classes. The name is computed once, at construction. The
 * other queries read MethodBase flags, attributes or the declaring assembly on each call.
 */
using System;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.wilyassert;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.dotnet.metadata
{
    public class ReflectedModeledMethod : IModeledMethod
    {
        private readonly System.Reflection.MethodBase fMethod;
        private readonly IMethodName fName;

        protected ReflectedModeledMethod(System.Reflection.MethodBase method)
        {
            fMethod = method;
            fName = getMethodName(method);
        }

        protected System.Reflection.MethodBase getReflectedMethod()
        {
            return fMethod;
        }

        /// <summary>
        /// Uses the same two matching paths as ReflectedModeledClass.containsAnnotation. It checks
        /// attributes declared on the method itself and ignores any on overridden base methods.
        /// </summary>
        public bool containsAnnotation(IClassName annotationName)
        {
            if (annotationName is ReflectedModeledClass)
            {
                return fMethod.GetCustomAttributes(((ReflectedModeledClass)annotationName).getReflectedType(), false).Length > 0;
            }
            else
            {
                System.Object[] attributes = fMethod.GetCustomAttributes(false);

                for (int i = 0; i < attributes.Length; i++)
                {
                    if (ReflectedModeledClass.getClassName(attributes[i].GetType()).looselyMatches(annotationName))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public IMethodName getMethodName()
        {
            return fName;
        }

        public IModeledClass getModeledClass()
        {
            // DeclaringType is null for methods defined at module level, so those return null.
            // Each call wraps the type in a new ReflectedModeledClass, so results are not the same
            // instance between calls.
            if (fMethod.DeclaringType != null)
            {
                return ReflectedModeledClass.getModeledClass(fMethod.DeclaringType);
            }
            else
            {
                return  null;
            }
        }

        public IMethodSignature getSignature()
        {
            return fName.getSignature();
        }

        /// <summary>
        /// Treated as having code whenever the method is not abstract.
        /// </summary>
        public bool hasBytecode()
        {
            return !fMethod.IsAbstract;
        }

        public bool isClassConstructor()
        {
            return fMethod.IsConstructor && fMethod.IsStatic;
        }

        /// <summary>
        /// Constructors and abstract methods are excluded. Every other method counts as complex,
        /// with no look at its body.
        /// </summary>
        public bool isComplex()
        {
            // all (non-abstract) .NET methods with code are "complex"
            return !fMethod.IsConstructor && !fMethod.IsAbstract;
        }

        /// <summary>
        /// includeRestricted does not change the result.
        /// </summary>
        public bool isComplex(bool includeRestricted)
        {
            return this.isComplex();
        }

        /// <summary>
        /// Compares with the declaring assembly's EntryPoint. The result is false when the method
        /// has no declaring type, when the assembly is not found, or when the assembly has no entry
        /// point, as in a class library.
        /// </summary>
        public bool isEntryPoint()
        {
            Type type = fMethod.DeclaringType;
            if (type != null)
	        {
                System.Reflection.Assembly assembly = CoreCompat.GetAssembly(type);
                if (assembly != null)
                {
                     System.Reflection.MethodInfo entryPoint = assembly.EntryPoint;
                     if (entryPoint != null)
                     {
                        return fMethod.Equals(entryPoint);
                     }
                }
	        }
            return false;
        }

        public bool isInstanceConstructor()
        {
            return fMethod.IsConstructor && !fMethod.IsStatic;
        }

        public bool isRemote()
        {
            Assertion.unimplemented("ReflectedModeledMethod.isRemote() is not implemented");
            return false;
        }

        public bool isStatic()
        {
            return fMethod.IsStatic;
        }

        static public IModeledMethod getModeledMethod(System.Reflection.MethodBase method)
        {
            return new ReflectedModeledMethod(method);
        }

        static public IMethodName getMethodName(System.Reflection.MethodBase method)
        {
            IClassName returnName;
            // ConstructorInfo is not a MethodInfo, so constructors and static initializers get
            // void as their return type. For example, int Add(int a, int b) gets a return name
            // built from System.Int32 and two parameter names of the same type, listed in
            // declaration order.
            if (method is System.Reflection.MethodInfo)
            {
                returnName = ReflectedModeledClass.getClassName(((System.Reflection.MethodInfo)method).ReturnType);
            }
            else
            {
                returnName = ReflectedModeledClass.getClassName(typeof(void));
            }
            IClassName[] paramNames = ReflectedModeledClass.getClassNames(method.GetParameters());

            // Only the method's simple name and its signature types go into the result; the
            // declaring type is not part of this name.
            return com.melsabex.util.classfile.dotnet.MethodName.getMethodName(method.Name, new com.melsabex.util.classfile.dotnet.MethodSignature(returnName, paramNames));
        }
    }
}

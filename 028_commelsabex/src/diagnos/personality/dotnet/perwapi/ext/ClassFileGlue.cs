using System;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.util.classfile.dotnet;
using Type = com.melsabex.diagnos.personality.dotnet.perwapi.lib.Type;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.ext
{
    /// <summary>
    /// These static methods glue the agent's class file package to PERWAPI's ref.dll,
    /// so that we can load a PERWAPI namespace into the agent's ClassSearcher.  MethodName objects
    /// get made in here, then passed back to the agent's code in the cross-package fashion it likes. 
    /// You should prefer creating methods here, rather than e.g. calling MethodName.getMethodName(), 
    /// so we can preserve the invariant that references to PERWAPI classes occur only in this 
    /// package.
    /// </summary>
    public abstract class ClassFileGlue
    {
        /// <summary>
        /// Private constructor: the class only holds static conversion methods.
        /// </summary>
        private ClassFileGlue()
        {
        }

        public static IClassName getClassNameFromMember(Member m) {
          return m.GetParentClass().GetClassName();
        }

        public static IClassName getClassNameFromMethod(IBackendMethod m) {
          return m.GetParentClass().GetClassName();
        }

        public static IClassName getClassNameFromField(Field f) {
          return getClassNameFromMember(f);
        }

        /// <summary>
        /// A null type array maps to an empty array rather than null.
        /// </summary>
        private static IClassName[] convertTypesToClassNames(Type[] types) {
          if (types == null) { return new IClassName[0]; }
          IClassName[] result = new IClassName[types.Length];
          for (int i = 0; i < types.Length; i++) {
            result[i] = types[i].GetClassName();
          }
          return result;
        }

        /// <summary>
        /// Both the Method and IBackendMethod paths build signatures here, so return and parameter
        /// types convert the same way.
        /// </summary>
        private static IMethodSignature getSignatureFromMethod(Type[] paramTypes, Type retType) {
          return new MethodSignature(retType.GetClassName(), convertTypesToClassNames(paramTypes));
        }

        public static IMethodSignature getSignatureFromMethod(IBackendMethod m) {
          return ClassFileGlue.getSignatureFromMethod(m.GetParTypes(), m.GetRetType());
        }

        public static IMethodName getMethodNameFromMethod(IBackendMethod m) {
          IMethodName result =
              MethodName.getMethodName(m.Name(), ClassFileGlue.getSignatureFromMethod(m));
          return result;
        }

        /// <summary>
        /// Mirrors the public IBackendMethod overload for plain Methods, feeding
        /// FullyQualifiedMethodName with the owning class name.
        /// </summary>
        private static IMethodName getMethodNameFromMethod(Method m) {
            IMethodName result =
                MethodName.getMethodName(m.Name(), ClassFileGlue.getSignatureFromMethod(m.GetParTypes(), m.GetRetType()));
            return result;
        }

        public static FullyQualifiedMethodName getFullyQualifiedMethodNameFromMethod(Method m) {
          return 
            new FullyQualifiedMethodName
              (ClassFileGlue.getClassNameFromMember(m),
               ClassFileGlue.getMethodNameFromMethod(m));
        }

        public static FullyQualifiedMethodName getFullyQualifiedMethodNameFromMethod(IBackendMethod m) {
          return 
            new FullyQualifiedMethodName
              (ClassFileGlue.getClassNameFromMethod(m),
               ClassFileGlue.getMethodNameFromMethod(m));
        }

        /// <summary>
        /// A field's slot signature comes from the class name of its field type alone.
        /// </summary>
        public static ISlotSignature getSignatureFromField(Field f) {
          return SlotSignature.getSlotSignatureFromClassName(f.GetFieldType().GetClassName());
        }

        public static IFieldName getFieldNameFromField(Field f) {
          IFieldName result = FieldName.getFieldName(f.Name(), ClassFileGlue.getSignatureFromField(f));
          return result;
        }

        public static FullyQualifiedFieldName getFullyQualifiedFieldNameFromField(Field f) {
          return
            new FullyQualifiedFieldName
              (ClassFileGlue.getClassNameFromField(f),
               ClassFileGlue.getFieldNameFromField(f));
        }

    }
}

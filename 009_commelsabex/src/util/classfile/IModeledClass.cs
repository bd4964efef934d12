/*
 * Declares a model of a class: its name, an optional superclass, whether it is an interface or a
 * value type, and queries for inheritance, annotations, referenced classes and declared methods.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.classfile
{
    public interface IModeledClass 
    {
        IClassName getClassName();

        bool hasSuperClass();

        IClassName getSuperClassName();

        bool isInterface();

        bool isValueType();

        bool inheritsDirectlyFromInterface(IClassName interfaceName);

        bool isInstanceOf(IClassName classOrinterfaceName);

        IteratorGlue getAllDeclaredMethods();

        bool containsAnnotation(IClassName annotationName);

        bool referencesClass(IClassName referencedName);

        /// <summary>
        /// Writes a readable description of the class to the log.
        /// </summary>
        void debugDump(com.melsabex.dotnetglue.java.io.PrintWriterGlue log);
    }
}

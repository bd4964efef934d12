/*
 * Declares a model of one method, linked to its owning modeled class, with its name and signature
 * and flags for constructors, static, entry point, bytecode, complexity, annotations and remoting.
 */
namespace com.melsabex.util.classfile
{
    public interface IModeledMethod 
    {
        IModeledClass getModeledClass();

        IMethodName getMethodName();

        IMethodSignature getSignature();

        bool isInstanceConstructor();

        bool isClassConstructor();

        bool isStatic();

        bool isEntryPoint();

        bool hasBytecode();

        bool isComplex();

        bool containsAnnotation(IClassName annotationName);

        bool isComplex(bool includeRestricted);

        bool isRemote();
    }
}

/*
 * Holds a class's assembly name and class name, fetched from the module's manipulator once, when
 * the entry is built. The three constructors chain from least to most information. Given only a
 * token, the assembly name string is asked of the backend; given a string, it is parsed into an
 * AssemblyName. The full constructor then fetches the class name and combines the two into an
 * IClassName.
 */
using System;
using AssemblyName = com.melsabex.util.classfile.dotnet.AssemblyName;
using IClassName = com.melsabex.util.classfile.IClassName;
using ClassName = com.melsabex.util.classfile.dotnet.ClassName;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache  {

/**
 * A cache for .NET Class information
 */
internal class ClassInfo  {
    readonly ClassCache fOwner;

    readonly String fAssemblyNameString;

    readonly String fClassNameString;

    readonly AssemblyName fAssemblyName;

    readonly IClassName fClassName;

    public ClassInfo(ClassCache owner, uint classToken, String assemblyNameString, AssemblyName assemblyName) {
        fOwner = owner;
        
        IntPtr moduleID = owner.getOwningModuleInfo().getModuleID();
        // getOwner can be called here because fOwner was assigned just above.
        IProfilerMetaDataBatchingManipulator manipulator = getOwner().getOwningModuleInfo().getManipulator();
        
        fAssemblyNameString = assemblyNameString;
        fAssemblyName = assemblyName;
        // This is a single backend query, made once per entry; every later name read comes from
        // the stored field.
        fClassNameString = manipulator.getClassName(moduleID, classToken);
        fClassName = ClassName.getClassName((com.melsabex.util.classfile.IContainerName) fAssemblyName, fClassNameString);
    }

    public ClassInfo(ClassCache owner, uint classToken, String assemblyNameString)
    : this(owner, classToken, assemblyNameString, (AssemblyName) AssemblyName.getAssemblyName(assemblyNameString)) {
    }

    public ClassInfo(ClassCache owner, uint classToken)
    : this(owner, classToken, owner.getOwningModuleInfo().getManipulator().getAssemblyNameFromClass(owner.getOwningModuleInfo().getModuleID(), classToken)) {
    }

    protected ClassCache getOwner() {
        return fOwner;
    }

    public AssemblyName getAssemblyName() {
        return fAssemblyName;
    }

    public String getAssemblyNameString() {
        return fAssemblyNameString;
    }

    public IClassName getClassName() {
        return fClassName;
    }

    public String getClassNameString() {
        return fClassNameString;
    }
}
}

using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache  {

/// <summary>
/// A cache holding information about .NET Class Definitions
/// </summary>
/// 
internal class ClassDefInfo : ClassInfo {
    readonly uint fGenericParameterCount;

    readonly String[] fImplementedInterfacesAssemblyNames;
    readonly String[] fImplementedInterfacesClassNames;

    ClassInfo fSuperClassInfo = null;
    
    bool fIsValueType = false;

    /// <summary>
    /// Definitions belong to the owning module's own assembly, so the module's assembly name is
    /// passed instead of issuing a query.
    /// </summary>
    public ClassDefInfo(ClassCache owner, uint classToken) 
    : base(owner, classToken, 
           owner.getOwningModuleInfo().getAssemblyNameString(), owner.getOwningModuleInfo().getAssemblyName()) {
    Assertion.melsabexAssert(ClassCache.classTokenIsDef(classToken));

    IntPtr moduleID = owner.getOwningModuleInfo().getModuleID();
    IProfilerMetaDataBatchingManipulator manipulator = getOwner().getOwningModuleInfo().getManipulator();

    // When generics are unsupported, fGenericParameterCount stays 0.
    if (owner.getOwningModuleInfo().getOwningModuleCache().supportsGenerics()) {
        uint gpc = 0;
        // if the class name looks generic (== ends with _1, _2, _<eof>), quiz about
        // the count of generic parameters to it's definition. Since ildasm mangles the
        // class name in its output, we should see the same thing for a metadata query,
        // which means that either the name is not generic, or end ends in _<number>, so 
        // for a non-generic type we will only ask one question per class, because we 
        // can infer the fact that it is not generic from the name, which is a string
        // that we have already fetched.
        if (GenericClassName.isGenericType(getClassNameString())) {
            gpc = manipulator.getGenericClassParameterCount(moduleID, classToken);
        }

        fGenericParameterCount = gpc;
    }

    // The interface lists are filled once here and are never refreshed during this object's life.
    manipulator.getImplementedInterfaces(moduleID, classToken, out fImplementedInterfacesAssemblyNames, out fImplementedInterfacesClassNames);
    }

    // note that this is slightly eager fetching
    public void setSuperClassToken(uint token)  {
        // Only the first call resolves the superclass and value-type status; later calls are
        // ignored.
        if (fSuperClassInfo == null) {
        IntPtr moduleID = getOwner().getOwningModuleInfo().getModuleID();
        fSuperClassInfo = getOwner().getClassInfo(token);

        // determine value-type status
        IProfilerMetaDataBatchingManipulator manipulator = getOwner().getOwningModuleInfo().getManipulator();
        // A class counts as a value type if its superclass loosely matches System.ValueType, or if
        // it is System.ValueType itself.
        bool ourSuperClassIsSystemValueType = getSuperClassName() != null && ClassFileUtilities.looselyMatches(ClassName.kSystemValueTypeClassName, getSuperClassName());
        fIsValueType = ourSuperClassIsSystemValueType
            || ClassFileUtilities.looselyMatches(ClassName.kSystemValueTypeClassName, getClassName());
        }
    }

    /// <summary>
    /// This and the following getters require setSuperClassToken to have run first.
    /// </summary>
    public String getSuperClassAssemblyNameString() {
        Assertion.melsabexAssert(fSuperClassInfo != null);
        return fSuperClassInfo.getAssemblyNameString();
    }

    public String getSuperClassNameString() {
        Assertion.melsabexAssert(fSuperClassInfo != null);
        return fSuperClassInfo.getClassNameString();
    }

    public IClassName getSuperClassName() {
        Assertion.melsabexAssert(fSuperClassInfo != null);
        return fSuperClassInfo.getClassName();
    }

    public bool isValueType() {
        Assertion.melsabexAssert(fSuperClassInfo != null);
        return fIsValueType;
    }

    public uint getGenericParameterCount() {
        return fGenericParameterCount;
    }

    /// <summary>
    /// A null assemblyName matches interfaces from any assembly; className is compared exactly and
    /// must not be null.
    /// </summary>
    public bool implementsInterface(String assemblyName, String className)  {
        for (int i = 0; i < fImplementedInterfacesAssemblyNames.Length; i++) {
        if (assemblyName == null
        || assemblyName.Equals(fImplementedInterfacesAssemblyNames[i])) {
            if (className.Equals(fImplementedInterfacesClassNames[i])) {
            return true;
            }
        }
        }
        return false;
    }
}
}

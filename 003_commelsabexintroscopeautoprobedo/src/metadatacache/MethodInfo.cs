/*
 * Fetches a method's name, signature and flags from the owning module's manipulator in the
 * constructor, plus its generic parameter count when the module cache supports generics. Later
 * reads are answered from those fields. Attribute checks are worked out lazily and remembered for
 * each attribute name.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache {
using System;
using System.Collections;
using com.melsabex.util;

/**
 * A cache holding information about .NET methods
 */
internal class MethodInfo  {
    private ModuleInfo fOwner;
    private uint fMethodToken;
    private String fName;
    private byte[] fSignature;
    private uint fGenericParameterCount;
    private UInt16 fFlags;
    private Hashtable fAttributePresenceCache;

    public MethodInfo(ModuleInfo owningModule, uint methodToken)  {
	fOwner = owningModule;
	fMethodToken = methodToken;
	fAttributePresenceCache = new Hashtable();
	IProfilerMetaDataBatchingManipulator manipulator = owningModule.getManipulator();
	fName = manipulator.getMethodName(owningModule.getModuleID(), methodToken);
	fSignature = manipulator.getMethodSignature(owningModule.getModuleID(), methodToken);
	fFlags = manipulator.getMethodFlags(owningModule.getModuleID(), methodToken);
	
	// Without generics support, the count stays at its default of zero.
	if (owningModule.getOwningModuleCache().supportsGenerics()) {
	    fGenericParameterCount = manipulator.getGenericMethodParameterCount(owningModule.getModuleID(), methodToken);
	}
    }

    public String getName() {
	return fName;
    }

    public byte[] getSignature() {
	return fSignature;
    }

    public UInt16 getFlags() {
	return fFlags;
    }

    public uint getGenericParameterCount() {
	return fGenericParameterCount;
    }

    public bool hasAttribute(String attributeName)  {
	Object obj = (Object) fAttributePresenceCache[attributeName];
	if (obj == null) {
	    bool isPresent = fOwner.getManipulator().hasMethodAttribute(fOwner.getModuleID(), fMethodToken, attributeName);
	    // The result is stored as one of the shared BooleanGlue objects so the final test can
	    // compare references. A Hashtable miss yields null, which marks an attribute that has not
	    // been asked about yet.
	    obj = isPresent ? BooleanGlue.kTrue : BooleanGlue.kFalse;
	    fAttributePresenceCache[attributeName] = obj;
	    return isPresent;
	} 

	return obj == BooleanGlue.kTrue;
    }
}
}

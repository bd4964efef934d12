/*
 * Answers type questions about a backend method's parameters and return type, and strips a
 * trailing by-reference marker from slot signatures. The two instance checks both compare a type's
 * index with one fixed constant. The static chopReference works on signature strings alone and
 * also reports, through out parameters, whether it changed anything and which System.TypeCode the
 * unwrapped type has.
 */
using System;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using Type = com.melsabex.diagnos.personality.dotnet.perwapi.lib.Type;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    public class BackingMethodParameterParser
    {
        /// <summary>
        /// Compared against Type.GetTypeIndex for both parameter and return types.
        /// </summary>
        private const int CustomValueTypeIndex = 17;

        private readonly IBackendMethod fBackingMethod;

        public BackingMethodParameterParser(IBackendMethod b)
		{
			this.fBackingMethod = b;
		}

        private bool isPERWAPITypeCustomValueType(Type t)
		{
	        int typeKind = t.GetTypeIndex();
	        return typeKind == CustomValueTypeIndex;
		}
 
        public bool isParameterAtIndexCustomValueType(int index)
		{
			// The index selects from the backend method's parameter type list as returned, so it
			// must be in range for that list.
			Type parameterType = fBackingMethod.GetParTypes()[index];
			return isPERWAPITypeCustomValueType(parameterType);
		}

        public bool isReturnTypeCustomValueType()
		{
			Type parameterType = fBackingMethod.GetRetType();
			return isPERWAPITypeCustomValueType(parameterType);
		}

        /// <summary>
        /// Returns the 'passed/returned by value' (non &) variant of the passed ISlotSignature.
        /// </summary>
		public static ISlotSignature chopReference(ISlotSignature original, out bool isModified, out System.TypeCode typeCode)
		{
			ISlotSignature parameter = original;
			String origSigString = original.getSignatureString();
			// Only a '&' in the final position counts. A '&' elsewhere, or none at all, takes the
			// else branch.
			int lastIndex = origSigString.LastIndexOf('&');
			// Example: "System.Int32&" has length 13, and its last '&' is at index 12, so 12 + 1
			// == 13 and the marker is chopped.
			if (((lastIndex + 1) == origSigString.Length))
			{
				// For "System.Int32&" this keeps the first 12 characters, "System.Int32".
				String modifiedSig = origSigString.Substring(0, lastIndex);
				SlotSignature modifiedSlotSig = (SlotSignature) SlotSignature.getSlotSignatureFromPossiblyQualifiedClassNameString(modifiedSig);
				isModified = true;
				// For the System.Int32 example this yields TypeCode.Int32. That is the kind of
				// code MethodCallBuilder.pushByRefArgumentByIndex switches on to choose a
				// dereference instruction.
				typeCode = System.Type.GetTypeCode(modifiedSlotSig.getSignatureType());
				parameter = modifiedSlotSig;
			}
			else
			{
				isModified = false;
				// TypeCode.Empty signals that no unwrapping happened, and the original signature
				// object is returned unchanged.
				typeCode = System.TypeCode.Empty;
			}
			return parameter;
		}
    }
}

/*
 * Decodes .NET metadata signature blobs (field, local, method and method-spec signatures) into the
 * model's Type objects, reading element-type bytes and compressed integers from an in-memory
 * stream. GetBlobType is the recursive core: each element-type byte either maps directly to a
 * primitive or introduces further bytes, which are read by calling GetBlobType again. Type
 * references are coded indexes resolved through the ILReader. Generic parameters are resolved
 * against the reader's current class and method scopes, which the GENINST case changes for a
 * while. Counts are checked against the bytes left, so a corrupt count fails early instead of
 * allocating a huge array.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
    using System;
    using System.IO;

    // BlobReader provides functions to read types and signatures from a binary blob.
    internal class BlobReader : BaseReader
    {
        /// <summary>
        /// Supplies metadata elements for coded indexes, plus the shared generic scope state:
        /// currentClassScope, currentMethodScope and genInstNestLevel.
        /// </summary>
        private ILReader fILReader;

        internal BlobReader(ILReader ilReader, byte[] localBytes) : base(new MemoryStream(localBytes))
        {
            this.fILReader = ilReader;
        }

        internal Type GetFieldType()
        {
            // 0x06 is the FIELD calling-convention byte that starts a field signature in ECMA-335.
            if (ReadByte() != 0x06)
                throw new Exception("Expected a field type");
            return GetBlobType();
        }

        internal Local[] ReadLocalSig()
        {
            if (ReadByte() != LocalSig.LocalSigByte)
                throw new Exception("Expected a LocalSig");
            uint count = ReadCount();
            Local[] retVal = new Local[count];
            for (uint i = 0; i < count; i++)
            {
                Type locType = GetBlobType();
                // PINNED arrives as its own element before the local's real type, so seeing the
                // Pinned singleton means the next type read is the actual one and the local is
                // flagged pinned.
                bool pinned = (locType == Pinned.getSingleton());
                if (pinned)
                    locType = GetBlobType();
                // Locals get synthetic names from their position: loc0, loc1, and so on.
                retVal[i] = new Local("loc" + i, locType, pinned);
            }
            return retVal;
        }

        internal Type GetBlobType()
        {
            byte elemType = ReadByte();

            if (Diag.DiagOn) System.Console.WriteLine("Getting blob type " + (ElementType)elemType);

            // Element-type bytes below the primitive table's length index it directly; all other
            // bytes fall through to the switch.
            if (elemType < PrimitiveType.primitives.Length)  // simple type
                return PrimitiveType.primitives[elemType];

            switch (elemType)
            {
                case (byte)ElementType.PTR:
                    {
                        // Custom modifier for unmanaged types
                        Type baseType = GetBlobType();
                        return new UnmanagedPointer(baseType);
                    }
                case (byte)ElementType.BYREF:
                    {
                        Type type = GetBlobType();
                        return new ManagedPointer(type);
                    }
                case (byte)ElementType.VALUETYPE:
                    {
                        // A TypeDefOrRef coded index follows, and the resolved class object itself
                        // is marked as a value class.
                        uint codedIndex = ReadCompressedNum();
                        Class retClass = (Class)GetCodedElement(CIx.TypeDefOrRef, codedIndex);
                        retClass.MakeValueClass();
                        return retClass;
                    }
                case (byte)ElementType.CLASS:
                    {
                        uint codedIndex = ReadCompressedNum();
                        Class retClass = (Class)GetCodedElement(CIx.TypeDefOrRef, codedIndex);
                        return retClass;
                    }
                case (byte)ElementType.ARRAY:
                    {
                        // ARRAY layout: element type, rank, a count of sizes followed by the
                        // sizes, then a count of lower bounds followed by the bounds.
                        Type baseType = GetBlobType();
                        int rank = (int)ReadCompressedNum();
                        int numSizes = (int)ReadCount();
                        int[] sizes = null;
                        if (numSizes > 0)
                        {
                            sizes = new int[numSizes];
                            for (int i = 0; i < numSizes; i++)
                                sizes[i] = (int)ReadCompressedNum();
                        }
                        int numLoBounds = (int)ReadCount();
                        int[] loBounds = null;
                        int[] upBounds = null;
                        if (numLoBounds > 0)
                        {
                            loBounds = new int[numLoBounds];
                            upBounds = new int[numLoBounds];
                            for (int i = 0; i < numLoBounds; i++)
                            {
                                loBounds[i] = (int)ReadCompressedNum();
                                // The upper bound is the lower bound plus the size minus one, so
                                // lower 1 and size 3 give 3. A dimension without a size gets the
                                // lower bound minus one, so lower 1 gives 0.
                                upBounds[i] = loBounds[i] + ((numSizes > i) ? sizes[i] : 0) - 1;
                            }
                        }
                        // With no sizes the array gets only a rank, even if lower bounds were
                        // read. Sizes without lower bounds give sized dimensions, and both
                        // together give explicit lower and upper bounds.
                        if (numSizes == 0)
                            return new BoundArray(baseType, rank);
                        else if (numLoBounds == 0)
                            return new BoundArray(baseType, rank, sizes);
                        else
                            return new BoundArray(baseType, rank, loBounds, upBounds);
                    }
                case (byte)ElementType.TYPEDREF:
                    return PrimitiveType.TypedRef;
                case (byte)ElementType.I:
                    return PrimitiveType.IntPtr;
                case (byte)ElementType.U:
                    return PrimitiveType.UIntPtr;
                case (byte)ElementType.FNPTR:
                    {
                        // A function pointer carries a full method signature, including its own
                        // calling-convention byte, so firstByteRead is false.
                        MethSig methSig = ReadMethSig(null, false);
                        return new MethPtrType(methSig);
                    }
                case (byte)ElementType.OBJECT:
                    return PrimitiveType.Object;
                case (byte)ElementType.SZARRAY:
                    {
                        Type baseType = GetBlobType();
                        return new ZeroBasedArray(baseType);
                    }
                case (byte)ElementType.CMOD_REQD:
                case (byte)ElementType.CMOD_OPT:
                    {
                        // A custom modifier names its modifier class first and then the modified
                        // type. PINNED may appear between them; in that case the real type follows
                        // and pinned is kept on the result.
                        uint modTypeIndex = ReadCompressedNum();
                        Class modType = (Class)GetCodedElement(CIx.TypeDefOrRef, modTypeIndex);
                        Type baseType = GetBlobType();
                        bool pinned = false;
                        if (baseType is Pinned)
                        {
                            pinned = true;
                            baseType = GetBlobType();
                        }
                        return new CustomModifiedType(baseType, (CustomModifier)elemType, modType, pinned);
                    }
                case (byte)ElementType.SENTINEL:
                    return Sentinel.getSingleton();
                case (byte)ElementType.PINNED:
                    return Pinned.getSingleton();
                case (byte)ElementType.GENINST:
                    {
                        // The generic type itself is read first, then the argument count, then the
                        // arguments.
                        Class classRef = (Class)GetBlobType();
                        Class typeScope = fILReader.currentClassScope;
                        uint numGenTypes = GetGenParamNum();
                        // Only a nested instantiation, where the level is already above zero,
                        // switches the class scope to the generic type, so VAR indices inside its
                        // arguments resolve against it. For a ClassDesc with arguments, an empty
                        // parameter array is installed first for the VAR case to fill. Example:
                        // the outer GENINST at level 0 leaves the scope alone and reads its
                        // arguments at level 1. An inner GENINST there switches the scope, reads
                        // at level 2, and restores the scope once back at level 1.
                        if (fILReader.genInstNestLevel > 0)
                        {
                            if (classRef is ClassDesc && numGenTypes > 0)
                            {
                                GenericParam[] genPars = new GenericParam[numGenTypes];
                                // Make placeholders for generic params to be filled in later
                                ((ClassDesc)classRef).InitializeGenericParams(genPars);
                            }
                            fILReader.currentClassScope = classRef;
                        }
                        fILReader.genInstNestLevel++;
                        ClassSpec retClass = new ClassSpec(classRef, GetListOfType(numGenTypes));
                        fILReader.genInstNestLevel--;
                        // Restores the saved scope only while still nested, matching the switch
                        // above.
                        if (fILReader.genInstNestLevel > 0)
                        {
                            fILReader.currentClassScope = typeScope;
                        }
                        return retClass;
                    }
                case (byte)ElementType.VAR:
                    {
                        // Without a class scope, the index yields an anonymous class parameter.
                        if (fILReader.currentClassScope == null)
                            // No class scope - likely in a FieldDef
                            return GenericParam.AnonClassPar(ReadCompressedNum());
                        else
		        {
			  int genParSeqNum = (int)ReadCompressedNum();
                            // Replace existing placeholder with actual parameter
                            if ((Object)(fILReader.currentClassScope) is ClassDesc)
                            {
			      // A new GenericParam is stored at the index for a ClassDesc or
			      // ConstructedTypeSpec scope, and the scope's GetGenPar then supplies the
			      // parameter that is returned.
			      GenericParam genPar = new GenericParam(null, (ClassDesc)fILReader.currentClassScope, genParSeqNum);
                                ((ClassDesc)fILReader.currentClassScope).SetGenericParam(genPar, genParSeqNum);
                            }
                            if ((Object)(fILReader.currentClassScope) is ConstructedTypeSpec)
			    {
			      GenericParam genPar = new GenericParam(null, (ConstructedTypeSpec)fILReader.currentClassScope, genParSeqNum);
                                ((ConstructedTypeSpec)fILReader.currentClassScope).SetGenericParam(genPar, genParSeqNum);
                            }
			    return fILReader.currentClassScope.GetGenPar((uint)genParSeqNum);
			}
                    }
                case (byte)ElementType.MVAR:
                    {
                        // Method generic parameters resolve against currentMethodScope, or become
                        // anonymous method parameters when it is null.
                        if (fILReader.currentMethodScope == null)
                            // No method scope
                            return GenericParam.AnonMethPar(ReadCompressedNum());
                        else
                            return fILReader.currentMethodScope.GetGenericParam((int)ReadCompressedNum());
                    }
                default:
                    // Unknown element types go to melsabexFail; the null return is reached only if
                    // that call returns.
                    com.melsabex.wilyassert.Assertion.melsabexFail("Unknown element type: " + (byte)elemType);
                    return null; // return type just needed to satisfy compiler
            }
        }

        internal MetaDataElement GetCodedElement(CIx code, uint ix)
        {
            // A coded index keeps the table tag in its low bits and the row in the rest. The mask
            // picks the tag, which selects the source table from CIxTables, and the shift leaves
            // the row; with a two-bit tag, for example, 0x0D gives tag 1 and row 3.
            uint mask = MetaData.CIxBitMasks[MetaData.CIxShiftMap[(uint)code]];
            uint srcTableIndex = (uint)MetaData.CIxTables[(int)code][ix & mask];
            ix = ix >> MetaData.CIxShiftMap[(uint)code];
	    com.melsabex.wilyassert.Assertion.melsabexAssert(fILReader != null);
            // Row 0 is the null reference, so no element is looked up.
            if (ix == 0)
                return null;
            else
                return fILReader.GetMetaDataElement(srcTableIndex, ix);
        }

        internal MethSig ReadMethSig(Method thisMeth, string name)
        {
            // Reads a complete signature, including the calling-convention byte, and then attaches
            // the name.
            MethSig retVal = ReadMethSig(thisMeth, false);
            retVal.name = name;
            return retVal;
        }

        internal MethSig ReadMethSig(Method currMeth, bool firstByteRead)
        {
            MethSig retVal = new MethSig(null);
            // When firstByteRead is true the caller has already consumed the byte, and callConv
            // keeps whatever the MethSig constructor set.
            if (!firstByteRead)
            {
	      byte methCallConv = ReadByte();
	      // A field tag in place of a calling convention means this is not a method signature;
	      // null is returned with only that byte consumed.
	      if (methCallConv == Field.FieldTag)
                {
                    return null;
                }
                retVal.callConv = (CallConv)methCallConv;
            }
            // Generic methods carry their generic parameter count before the parameter count; for
            // a MethodRef, matching generic parameters are created on it.
            if ((retVal.callConv & CallConv.Generic) != 0)
            {
                retVal.numGenPars = ReadCompressedNum();
                if (currMeth is MethodRef)
                {
                    ((MethodRef)currMeth).MakeGenericPars(retVal.numGenPars);
                }
            }
			uint numPars = ReadCount();
			if ( Diag.DiagOn )
                    System.Console.WriteLine("Method sig has " + numPars + " parameters");
            // The return type comes before the parameters.
            retVal.retType = GetBlobType();
			int sentinelPos = -1;
			System.Collections.ArrayList parTypes = new System.Collections.ArrayList();
			for (int i = 0; i < numPars; i++)
			{
				Type parType = GetBlobType(); //get aka read call type signature
				// A SENTINEL does not count as a parameter by itself. It marks where the vararg
				// optional parameters start, and the type after it is read as the first optional
				// one.
				if( parType == Sentinel.getSingleton() ) // we need to treat sentinels in a very different way
				{
					sentinelPos = i;
					parType = GetBlobType();
				}
				if ( Diag.DiagOn && parType == null )
                    System.Console.WriteLine("Param type is null");
				parTypes.Add( parType );
			}
			// Example: a count of 3 with the sentinel before the second type gives sentinelPos 1,
			// one fixed parameter and two optional ones, taken from list positions 1 and 2.
			if (sentinelPos > -1)
			{
				retVal.numPars = (uint)sentinelPos;
				retVal.numOptPars = numPars - retVal.numPars;
				retVal.optParTypes = new Type[retVal.numOptPars];
				for (int i = 0; i < retVal.numOptPars; i++)
					retVal.optParTypes[i] = (Type)parTypes[i + sentinelPos];
			}
			else
				retVal.numPars = numPars;
			retVal.parTypes = new Type[retVal.numPars];
			for (int i = 0; i < retVal.numPars; i++)
				retVal.parTypes[i] = (Type)parTypes[i];
            return retVal;
        }

        internal Type[] ReadMethSpecSig()
        {
            // A method-spec signature is the GENERICINST byte followed by a counted list of type
            // arguments.
            if (ReadByte() != (byte)MethodSpec.GENERICINST)
                throw new Exception("Expected a MethodSpec signature");
            return GetListOfType();
        }

        private uint GetGenParamNum()
        {
            return ReadCount();
        }

        private uint ReadCount()
        {
            uint count = ReadCompressedNum();
            // Each counted entry takes at least one byte, so a count larger than the bytes left
            // cannot be valid. With 3 bytes left, a count of 5 throws before any array is
            // allocated.
            if (count > BaseStream.Length - BaseStream.Position)
                throw new Exception("Count " + count + " exceeds the remaining blob data");
            return count;
        }

        /// <summary>
        /// Takes a count the caller has already read, unlike the overload below, which reads its
        /// own.
        /// </summary>
        private Type[] GetListOfType(uint numPars)
        {
            Type[] retVal = new Type[numPars];
            for (int i = 0; i < numPars; i++)
            {
                retVal[i] = GetBlobType();
            }
            return retVal;
        }

        private Type[] GetListOfType()
        {
            uint numPars = ReadCount();
            Type[] retVal = new Type[numPars];
            for (int i = 0; i < numPars; i++)
            {
                retVal[i] = GetBlobType();
            }
            return retVal;
        }
    }
}

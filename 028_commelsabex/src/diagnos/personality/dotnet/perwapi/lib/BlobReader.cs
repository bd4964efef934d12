using System;
using System.Collections;
using System.IO;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// In many cases blobs are used in the metadata row to hold the information
	/// rather than something which could get decoded directly (such as a string index)
	/// </summary>

	internal class BlobReader : BaseReader
	{
		ILReader fILReader;

		/// <summary>
		/// Construct a reader wrapping the localBytes passed as a parameter
		/// blobs will be read from it..
		/// </summary>

		internal BlobReader(ILReader ilReader, byte[] localBytes)
							: base(new MemoryStream(localBytes))
		{	fILReader = ilReader;
		}

		///<summary>
		///Read a field type from the blob
		///<returns>Type similar to GetBlobType() with appropriate verification</returns>
		///</summary>

		internal Type GetFieldType()
		{	if( ReadByte() != 6){
				throw new Exception("Expected a field type");
			}
			return GetBlobType();
		}
		/// <summary>
		/// read a locals signature from the blob
		/// </summary>

		internal Local[] ReadLocalSig()
		{	if( ReadByte() != LocalSig.LocalSigByte) 
			{	throw new Exception("Expected a LocalSig");
			}
			// The count comes before the types, and each local is named loc0, loc1, ... by its
			// position.
			uint num = ReadCompressedNum();
			Local[] locals = new Local[ num ];
			for( uint i=0; i<num; i++)
			{	Type locType = GetBlobType();
				// A pinned marker is its own element in front of the real type. Reading it costs a
				// second GetBlobType, and the local keeps the pinned flag.
				bool pinned = locType == Pinned.getSingleton();
				if(pinned){
					locType = GetBlobType();
				}
				locals[i] = new Local("loc"+i, locType, pinned);
			}
			return locals;
		}
		///<summary>
		///Read a type from a Sig blob with the "top byte" already
		///read from it. Construct the appropriate type and
		///return it. This is a primary user of the MetaDataReader ....
		///<seealso cref="ReadMethSig">ReadMethSig</seealso>
		///<returns>Type (any of the primitives, or constructed types)</returns>
		///</summary>

		internal Type GetBlobType()
		{	byte elemType = ReadByte();
			if( Diag.DiagOn)
			{	Console.WriteLine("Getting blob type "+((ElementType)elemType));
			}
			// Codes below the length of the primitives table are looked up directly, so the switch
			// only sees larger codes.
			if( elemType < PrimitiveType.primitives.Length )
				return PrimitiveType.primitives[elemType];


			switch(elemType)
			{	case (byte)ElementType.Ptr:
					return new UnmanagedPointer(GetBlobType());
				case (byte)ElementType.ByRef:
					return new ManagedPointer(GetBlobType());
				case (byte)ElementType.ValueType: 
				{	// we want the index here ..
					// This element type marks the TypeDefOrRef class as a value class before
					// returning it; ReferenceClass returns it unchanged.
					uint ix = ReadCompressedNum();
					// we specifically are interested in the type name
					// which is obtained via the GetCodedElement routine...
					Class tClass = (Class) GetCodedElement(CIx.TypeDefOrRef, ix);
					tClass.MakeValueClass();
					return tClass;
				}
				case (byte)ElementType.Class:
				{	uint ix = ReadCompressedNum();
					return (Class) GetCodedElement(CIx.TypeDefOrRef, ix);
				}
				case (byte)ElementType.Array:
				{	// NOTE we probably don't want to use BoundArray here, but rather
					// a specialized array type to keep the shape info - then you get into
					// the issue of what to do about it in the MSIL... opcodes for arrays
					//
					// the thing is to not get BoundArray confused with ZeroBasedArray (SZArray)
					Type arrayType = GetBlobType();
					// The shape is read as rank, then a counted list of sizes, then a counted list
					// of lower bounds. Each high bound is low + size - 1, or low - 1 when that
					// dimension has no size. Example: low 1 with size 10 gives bounds 1..10.
					int rank = (int) ReadCompressedNum();
					int numSizes = (int) ReadCompressedNum();
					int[] sizes = null;
					if( numSizes > 0)
					{	sizes = new int[numSizes];
						for( int i=0;i<numSizes;i++)
						{	sizes[i] = (int) ReadCompressedNum();
						}
					}
					int numLowBnds = (int) ReadCompressedNum();
					int[] lowLimits = null;
					int[] highLimits = null;
					if( numLowBnds > 0)
					{	lowLimits = new int[numLowBnds];
						highLimits = new int[numLowBnds];
						for( int i=0;i<numLowBnds;i++)
						{	lowLimits[i] = (int) ReadCompressedNum();
							highLimits[i] = lowLimits[i] + ((numSizes>i)?sizes[i]:0) - 1;
						}
					}
					// With no sizes, only the rank is kept even if lower bounds were read. With
					// sizes but no lower bounds, the sizes are kept.
					if( numSizes == 0 )
					{	return new BoundArray(arrayType,rank);
					}else if( numLowBnds == 0 )
					{	return new BoundArray(arrayType,rank,sizes);
					}else{
						return new BoundArray(arrayType,rank,lowLimits,highLimits);
					}
				}
				case (byte)ElementType.TypedByRef:
					return PrimitiveType.TypedRef;
				case (byte)ElementType.I:
					return PrimitiveType.IntPtr;
				case (byte)ElementType.U:
					return PrimitiveType.UIntPtr;
				case (byte)ElementType.FnPtr:
				{	MethSig msig = ReadMethSig(null,false);
					return new MethPtrType(msig);
				}
				case (byte)ElementType.Object:
					return PrimitiveType.Object;
				case (byte)ElementType.SZArray:
				{	return new ZeroBasedArray(GetBlobType());
				}
				case (byte)ElementType.CmodReqd:
				case (byte)ElementType.CmodOpt:
				{	Class modif_type =  (Class) GetCodedElement(CIx.TypeDefOrRef,ReadCompressedNum());
					Type def = GetBlobType();
					bool pinned = false;
					if( def is Pinned ) {
						pinned = true;
						def = GetBlobType();
					}
					return new CustomModifiedType(def,(CustomModifier) elemType,modif_type,pinned);
				}
				case (byte)ElementType.Sentinel:
					return Sentinel.getSingleton();
				case (byte)ElementType.Pinned:
					return Pinned.getSingleton();
				case (byte)ElementType.GenericInst:
				{	Class gClass = (Class) GetBlobType();
					// note the following must be saved during a generic instantiation
					// so that when the scope is re-enabled the scope is preserved
					// also, at the end of the current instantiation we have to
					// restore the scope.
					Class saveClassContext = fILReader.currentClassScope;

					// note that GenParamNum can initialize the current class scope... (on Class TypRef)
					uint numParams = GetGenParamNum();
					// parameters are setup after initialization above
					if( fILReader.genInstNestLevel > 0)
					{	if(gClass is ClassDesc)
						{	if(numParams>0)					// may just be the ones in MetaDataHeap
							{	GenericParam[] pars = new GenericParam[ numParams ];
								((ClassDesc)gClass).InitializeGenericParams(pars);
							}
						}
						fILReader.currentClassScope = gClass;
					}

					// The nesting level is raised only while the type arguments are read, so Var
					// codes inside them see the scope set above. The scope is swapped and restored
					// only when this instantiation sits inside another one.
					fILReader.genInstNestLevel++;
					ClassSpec ret = new ClassSpec(gClass,GetListOfType(numParams));
					fILReader.genInstNestLevel--;
					if(fILReader.genInstNestLevel > 0 )		// restore only at end
					{	fILReader.currentClassScope = saveClassContext;
					}
					return ret;
				}
				case (byte)ElementType.Var:
				{	// need to turn this into a reference to a GenericParam for a ClassDesc
					// implies that we then need to go lookup that class desc
					// this is done via 'wiring' and 'rewiring' as described in the GenericParam
					// class

					if(fILReader.currentClassScope == null)
					{	return GenericParam.AnonClassPar(ReadCompressedNum());
					}
					// Reached only with a class scope. A ClassDesc or ConstructedTypeSpec scope
					// records a fresh GenericParam at this index before the lookup.
					int index = (int) ReadCompressedNum();
					if( fILReader.currentClassScope is ClassDesc)
					{	// if it is the class we are loading then we want to tell the
						// class desc about the GenericParam.
						// this sets up the family of GenericParam's correctly
						GenericParam genPar = new GenericParam(null, (ClassDesc) fILReader.currentClassScope, index);
						((ClassDesc)fILReader.currentClassScope).SetGenericParam(genPar,index);
					}

					if( fILReader.currentClassScope is ConstructedTypeSpec)
					{	// need to create a valid generic param ... 
						GenericParam genPar = new GenericParam(null, (ConstructedTypeSpec) fILReader.currentClassScope, index);
						((ConstructedTypeSpec)fILReader.currentClassScope).SetGenericParam(genPar,index);
					}

					// x. this next method will return the appropriate generic param if it is wired
					GenericParam gPar = fILReader.currentClassScope.GetGenPar((uint)index);

					// NOTE : if the generic param does not refer back into the
					// ClassDesc or ConstructedType then it is as yet unwired - we must set it up in x.

					return gPar;
				}
				case (byte)ElementType.MVar:
                {	if( fILReader.currentMethodScope == null )
					{	return GenericParam.AnonMethPar( ReadCompressedNum() );
					}
					// Method generic parameters resolve against the current method scope, or
					// become anonymous when there is none.
					return fILReader.currentMethodScope.GetGenericParam( (int) ReadCompressedNum() );
				}
				// An unknown element code reports an assertion failure and yields null, so callers
				// can receive a null type.
				default:
					com.melsabex.wilyassert.Assertion.melsabexFail("Unknown element type: " + elemType.ToString());
					return null;
			}
		}
		///<summary>"wrap" the actual metadata table fetch
		///used to keep metadata syntax healthy
		///See ILReader.GetCodedElement()</summary>
		///<param name='code'>name of the CIx used</param>
		///<param name='ix'>value of the CIx used</param>
		///<returns>a MetaDataElement</returns>
		internal MetaDataElement GetCodedElement(CIx code, uint ix)
		{	// the basic meat of this routine works like this...
			// look at the CIxBitMasks to the the mask, dividing this mask
			// and the actual ix will tell you which table to fetch.
			// shift the ix by the CIxShiftMap and you get the 1-origin row where
			// it lives.
			// the actual call once these are computed is trivial....
			uint mask = MetaData.CIxBitMasks[MetaData.CIxShiftMap[(int)code]];
			// Example: if the shift for this code is 2 and the mask is 3, ix 13 selects tag 1 and
			// row 3.
			uint iTable = (uint) MetaData.CIxTables[(short)code][ (short)(ix & mask) ];
			ix >>= MetaData.CIxShiftMap[(int) code];
			com.melsabex.wilyassert.Assertion.melsabexAssert(fILReader != null);
			// Row 0 after the shift stands for a null reference, so no lookup is made.
			if( ix == 0 )
			{	return null;
			}else{
				return fILReader.GetMetaDataElement( iTable, ix );
			}
		}

		///<summary> Read a method signature from the current m_stream
		/// provided as localBytes for the Class</summary>
		
		internal MethSig ReadMethSig(Method thisMeth, string name)
		{	MethSig ret = ReadMethSig(thisMeth,false);	// returns null if FieldSig
			ret.name = name;
			return ret;
		}
		/// <summary>
		/// Read the method signature from the m_stream for the current
		/// column see also ReadMethSig(Method thisMeth, string name)
		/// </summary>
		/// <param name="currMeth">the method who owns this sig (used for setup)</param>
		/// <param name="firstByteRead">is the calling convention byte already read</param>
		/// <returns>a MethSig</returns>
		internal MethSig ReadMethSig(Method  currMeth , bool firstByteRead )
		{	MethSig msig = new MethSig(null);
			if(!firstByteRead)
			{	byte callConvByte = ReadByte();
				// A field tag means this is not a method signature: null is returned and nothing
				// more is read.
				if(callConvByte == Field.FieldTag)
				{		return null;
				}
				msig.callConv = (CallConv) callConvByte;
			}
			// A generic method stores its generic-parameter count before the parameter count. Only
			// a MethodRef owner gets matching generic parameters made.
			if((msig.callConv & CallConv.Generic) != 0)
			{	msig.numGenPars = ReadCompressedNum();
				// generic pars may already exist but let the call do checking
				if( currMeth is MethodRef )
					((MethodRef)currMeth).MakeGenericPars(msig.numGenPars);
			}
			uint numPars = ReadCompressedNum();				// number of params
			if( Diag.DiagOn)
			{	Console.WriteLine("Method sig has "+numPars+" parameters");
			}
			msig.retType = GetBlobType();
			// the sentinel if present is followed by the extra parameters
			int sentPos = -1;
			ArrayList pTypes = new ArrayList();
			for( int i=0;i<numPars;i++)
			{	
				// A sentinel is not a parameter: the type after it takes its place, and its
				// position marks where the vararg parameters begin. Example: 3 params with a
				// sentinel before the third give numPars 2 and numOptPars 1.
				Type pType = GetBlobType();
				if( pType == Sentinel.getSingleton() )
				{	sentPos = i;
					pType = GetBlobType();
				}
				if( Diag.DiagOn && pType == null)
				{	Console.WriteLine("Param type is null");
				}
				pTypes.Add(pType);
			}
			if( sentPos > -1 )
			{	msig.numPars = (uint) sentPos;
				msig.numOptPars = numPars - msig.numPars;
				msig.optParTypes = new Type[ msig.numOptPars ];
				for( int i=0; i < msig.numOptPars; i++)
				{	msig.optParTypes[i] = (Type) pTypes[i+sentPos];
				}
			}else{
				msig.numPars = numPars;
			}
			msig.parTypes = new Type[ (int)msig.numPars ];
			for( int i=0; i < (int) msig.numPars; i++)
			{	msig.parTypes[i] = (Type) pTypes[i];
			}
			return msig;
		}

		/// <summary>
		/// last of column readers helper routines
		/// assumes that the type has been read already
		/// </summary>
		/// <returns>An array of Types (composed of FieldMethSpec)</returns>
		internal Type[] ReadMethSpecSig()
		{	if(ReadByte() != MethodSpec.GENERICINST)
			{	throw new Exception("Expected a MethodSpec signature");
			}
			return GetListOfType();
		}

		private uint GetGenParamNum()
		{	// this reads the num_params from the Signature blob
			// used only from inside here
			return ReadCompressedNum();
		}
		
		/// <summary>
		/// The caller has already read the count; this reads exactly numPars types.
		/// </summary>
		private Type[] GetListOfType(uint numPars)
		{	Type[] ret = new Type[ numPars ];
			for( uint i = 0; i < numPars; i++)
			{	ret[i] = GetBlobType();
			}
			return ret;
		}

		/// <summary>
		/// Reads its own count from the blob before the types.
		/// </summary>
		private Type[] GetListOfType()
		{	uint numPars = ReadCompressedNum();
			Type[] ret = new Type[ numPars ];
			for( uint i = 0; i < numPars; i++)
			{	ret[i] = GetBlobType();
			}
			return ret;
		}
	}
}

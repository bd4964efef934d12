/*
 * Parses one method's raw body bytes into structured method objects, resolving each metadata token
 * it meets by asking an IMetaDataInquisitor for table rows, heap entries and signatures.
 * GetBackingMethod builds a ClassDef and MethodDef from the modeled class and the inquisitor's
 * signature bytes. ScopedReadByteCodes then reads the header, instruction stream and
 * exception-handler sections from the stream the constructor wraps. Tokens become elements through
 * GetMetaDataElement, which reads one table row with a MetaDataReader and calls back into this
 * class for blobs, parents and nested-class chains. Bytes left after the body are kept for
 * getExcessBuffer, and a clause token cut off by the end of the buffer is completed with bytes
 * fetched from the inquisitor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.IO;
using com.melsabex.diagnos.personality.dotnet.common;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
    /// <summary>
    /// One instance wraps one method's bytes, and every override here resolves against the same
    /// inquisitor.
    /// </summary>
    internal class ILReader : MethodReader
    {
        /// <summary>
        /// Source of every metadata row, heap entry, signature and token lookup; the add* methods
        /// also register new references through it.
        /// </summary>
        readonly IMetaDataInquisitor fMetaDataInquisitor;
        /// <summary>
        /// Read only by getCurrentAssemblyRef, to name the assembly that TypeDef rows belong to.
        /// </summary>
        readonly IModeledClass fModeledClass;
        readonly IModeledMethod fModeledMethod;
        /// <summary>
        /// Holds any bytes left in the stream after the body and its sections; it stays the empty
        /// array until ReadByteCodes finds such bytes.
        /// </summary>
        byte[] fBuffer;
        /// <summary>
        /// Sentinel for the fallback in ReadByteCodes, meaning no byte of a clause's final
        /// four-byte token could be read.
        /// </summary>
        const uint kUnknownIndex = 9999;

        /// <summary>
        /// The base reader works over a MemoryStream on methodBytes, which must begin with the
        /// method body header; ReadByteCodes seeks back to its start on each call.
        /// </summary>
        internal ILReader(IMetaDataInquisitor inquisitor, IModeledClass modeledClass, IModeledMethod modeledMethod, byte[] methodBytes) : base(new MemoryStream(methodBytes))
        {
            fMetaDataInquisitor = inquisitor;
            fModeledClass = modeledClass;
            fModeledMethod = modeledMethod;
            fBuffer = new byte[0];
        }

        /// <summary>
        /// The class comes from the modeled class's container, namespace and name. The signature
        /// and flags come from the inquisitor's raw bytes rather than from a blob index. Generic
        /// parameter counts also come from the inquisitor, not from the arguments.
        /// </summary>
        public BackendMethod GetBackingMethod(IModeledClass modeledClass, IModeledMethod modeledMethod)
        {
            string containerName = modeledClass.getClassName().getContainerName().getNameString();
            AssemblyRef assemblyRef = new AssemblyRef(containerName);
            string classNamespace = modeledClass.getClassName().getPackageName().getNameString();
            string className = modeledClass.getClassName().getNameString();

            ClassDef clsDef = ClassDefFactory.makeClassDef(assemblyRef, classNamespace, className);
            addGenericParameters(clsDef);
            if (modeledClass.isValueType())
            {
                clsDef.MakeValueClass();
            }

            string methodName = modeledMethod.getMethodName().getNameString();
            byte[] sigBytes = fMetaDataInquisitor.getMethodSignatureBytes();
            ushort methodFlags = fMetaDataInquisitor.getMethodFlags();
            
            BlobReader signatureReader = new BlobReader(this, sigBytes);
            // No owning method is passed, since the MethodDef is only created from this signature
            // on the next line.
            MethSig signature = signatureReader.ReadMethSig(null, methodName);
            MethodDef methodDef = new MethodDef(clsDef, signature, methodFlags);
            
            // Method type parameters are attached after the MethodDef exists, because each
            // GenericParam is built with the method as its owner.
            addGenericParameters(methodDef);
            return new BackendMethod(this, methodDef);
        }
        
        /// <summary>
        /// Sets the base reader's current class and method scope before parsing and clears both
        /// afterwards, so code that reads those fields during the read sees this method and its
        /// class.
        /// </summary>
        public void ScopedReadByteCodes(MethodDef method)
        {
            currentClassScope = method.GetParentClass();
            currentMethodScope = method;
            ReadByteCodes(method);   
            currentClassScope = null;
            currentMethodScope = null; 
        }

        /// <summary>
        /// Gives the class one GenericParam per class type parameter reported by the inquisitor,
        /// each with a null name and positions 0 to n-1. With a count of zero, SetGenericParams is
        /// not called at all.
        /// </summary>
        private void addGenericParameters(ClassDef cls) {
            

            uint genericParamCount = getGenericClassParameterCount();
            if (genericParamCount > 0) {
                GenericParam[] gpam = new GenericParam[genericParamCount];
                for (int i=0; i<genericParamCount; ++i) {
                    gpam[i] = new GenericParam(null, cls, i);
               }
                cls.SetGenericParams(gpam);
            }

        }

        /// <summary>
        /// Same as the class overload, but counts method type parameters and attaches them to the
        /// method.
        /// </summary>
        private void addGenericParameters(Method method) {
            uint genericParamCount = getGenericMethodParameterCount();
            if (genericParamCount > 0) {
                GenericParam[] gpam = new GenericParam[genericParamCount];
                for (int i=0; i<genericParamCount; ++i) {
                    gpam[i] = new GenericParam(null, method, i);
               }
                method.SetGenericParams(gpam);
            }

        }

        /// <summary>
        /// Returns the trailing bytes saved by ReadByteCodes, or the initial empty array if none
        /// were found.
        /// </summary>
        internal byte[] getExcessBuffer() {
            return fBuffer;
        }

        /// <summary>
        /// Builds a new AssemblyRef on each call from the modeled class's container name; TypeDef
        /// rows read by this reader are scoped to it.
        /// </summary>
        internal AssemblyRef getCurrentAssemblyRef()
        {
            IContainerName containerName = fModeledClass.getClassName().getContainerName();
            return new AssemblyRef(containerName.getNameString());
        }
        
        /// <summary>
        /// This and the accessors that follow forward straight to the inquisitor: string, blob and
        /// guid lookups take heap indices, and table lookups take a table number and a row counted
        /// from 1.
        /// </summary>
        internal String getString(uint strIx)
        {
            return fMetaDataInquisitor.getString(strIx);
        }

        internal byte[] getBlob(uint ix)
        {
            return fMetaDataInquisitor.getBlob(ix);
        }

        internal byte[] getGuid(uint ix)
        {
            return fMetaDataInquisitor.getGuid(ix);
        }

        public byte[] getTableRow(uint tableIx, uint rowIx)
        {
            return fMetaDataInquisitor.getTableRow(tableIx, rowIx);
        }

        public uint getTableColumnCount(uint tableIx)
        {
            return fMetaDataInquisitor.getTableColumnCount(tableIx);
        }

        public uint getColumn(uint tableIx, uint colIx, uint rowIx)
        {
            return fMetaDataInquisitor.getColumn(tableIx, colIx, rowIx);
        }

        public uint getTableColumnData(uint tableIx, uint rowIx, ref uint [] cols)
        {
            return fMetaDataInquisitor.getTableColumnData(tableIx, rowIx, ref cols);
        }

        private string getUserString(uint strIx)
        {
            return fMetaDataInquisitor.getUserString(strIx);
        }

        private uint getTypeTokenForMethod(uint rowIx)
        {
            return fMetaDataInquisitor.getTypeTokenForMethod(rowIx);
        }

        private uint getTypeTokenForField(uint rowIx)
        {
            return fMetaDataInquisitor.getTypeTokenForField(rowIx);
        }

        private uint getGenericClassParameterCount()
        {
            return fMetaDataInquisitor.getGenericClassParameterCount();
        }

        private uint getGenericMethodParameterCount()
        {
            return fMetaDataInquisitor.getGenericMethodParameterCount();
        }

        /// <summary>
        /// Called only by the end-of-stream fallback in ReadByteCodes; it returns signed bytes that
        /// the caller converts.
        /// </summary>
        private sbyte[] getMoreMethodBytes(uint neededBytesSize)
        {
            return fMetaDataInquisitor.getMoreMethodBytes(neededBytesSize);
        }

        /// <summary>
        /// Serializes the local signature and returns whatever index the inquisitor assigns to
        /// those bytes.
        /// </summary>
        internal uint addLocalSignature(LocalSig localSig)
        {
            byte [] localSigBytes = localSig.SigBytes();
            return fMetaDataInquisitor.addLocalSignature(localSigBytes);
        }

        /// <summary>
        /// Returns whatever index the inquisitor assigns to the added string.
        /// </summary>
        internal uint addUserString(string str)
        {
            return fMetaDataInquisitor.addUserString(str);
        }

        /// <summary>
        /// Gives a referenced type a Row token in the target module. System classes, definitions,
        /// value types that already have a row, and ClassSpec types are left untouched. For the
        /// rest, the assembly scope and type name are passed to the inquisitor, and the returned
        /// token is stored in type.Row.
        /// </summary>
        internal void addTypeRef(Class type)
        {
            if (type is SystemClass)
            {
                return;
            }
            if (type.isDef())
            {
                return;
            }
            if (type.isValueType() && type.Row > 0)
            {
                return;
            }

            AssemblyRef scope;

            if (type is ClassRef)
            {
                ClassRef classRef = (ClassRef)type;
                // The scope must be an AssemblyRef; any other scope makes this cast throw
                // InvalidCastException.
                scope = (AssemblyRef) classRef.GetScope();
            }
            else if (type is ClassSpec)
            {
                return;
            }
            else
            {
                ClassDef classDef = (ClassDef)type;
                scope = (AssemblyRef) classDef.GetScope();
            }
            // Each version part is cast to ushort before being passed on.
            uint token = fMetaDataInquisitor.addTypeRef(scope.Name(),scope.GetKey(), (ushort) scope.MajorVersion(), (ushort) scope.MinorVersion(), (ushort) scope.BuildNumber(), (ushort) scope.RevisionNumber(), type.TypeName() );
            type.Row = token;
            
        }
        
        /// <summary>
        /// Registers a reference to a method on a ClassRef parent and stores the returned token in
        /// method.Row. The parent must be a ClassRef and its scope an AssemblyRef, or the casts
        /// throw.
        /// </summary>
        internal void addMethodRef(Method method)
        {
            ClassRef parent = (ClassRef) method.GetParent();
            AssemblyRef scope = (AssemblyRef) parent.GetScope();

            // ClassRef return and parameter types are registered first, so they already carry Row
            // tokens before TypeSig writes the signature bytes below.
            Type returnType = method.GetRetType();
            if (returnType is ClassRef)
            {
                addTypeRef((ClassRef) returnType);
            }

            Type [] paramTypes = method.GetParTypes();
            for (int i=0; i<paramTypes.Length; ++i)
            {
                if (paramTypes[i] is ClassRef)
                {
                    addTypeRef((ClassRef)paramTypes[i]);
                }
            }

            // The method's signature is serialized to a byte array and sent along with the owning
            // type name and method name.
            MemoryStream stream = new MemoryStream();
            method.TypeSig(stream);
            byte [] type = stream.ToArray();
            uint token = fMetaDataInquisitor.addMethodRef(scope.Name(),scope.GetKey(), (ushort) scope.MajorVersion(), (ushort) scope.MinorVersion(), (ushort) scope.BuildNumber(), (ushort) scope.RevisionNumber(), parent.TypeName(), method.Name(), type);
            method.Row = token;
            
        }

        /// <summary>
        /// Takes the same registration steps as addMethodRef, but also passes the attribute value
        /// bytes, and the token the inquisitor returns replaces method.Row.
        /// </summary>
        internal void addCustomAttribute(Method method, byte [] val)
        {
            ClassRef parent = (ClassRef) method.GetParent();
            AssemblyRef scope = (AssemblyRef) parent.GetScope();

            Type returnType = method.GetRetType();
            if (returnType is ClassRef)
            {
                addTypeRef((ClassRef) returnType);
            }

            Type [] paramTypes = method.GetParTypes();
            for (int i=0; i<paramTypes.Length; ++i)
            {
                if (paramTypes[i] is ClassRef)
                {
                    addTypeRef((ClassRef)paramTypes[i]);
                }
            }

            MemoryStream stream = new MemoryStream();
            method.TypeSig(stream);
            byte [] type = stream.ToArray();
            uint token = fMetaDataInquisitor.addCustomAttribute(scope.Name(),scope.GetKey(), (ushort) scope.MajorVersion(), (ushort) scope.MinorVersion(), (ushort) scope.BuildNumber(), (ushort) scope.RevisionNumber(), parent.TypeName(), method.Name(), type, val);
            method.Row = token;
            
        }


        /// <summary>
        /// Returns candidate unchanged unless its visibility marks it as nested and an enclosing
        /// TypeDef is found. In that case it returns a NestedClassDef whose parent has itself been
        /// wrapped, so a type nested two levels deep yields a chain of two parents.
        /// </summary>
        internal ClassDef makeNestedHierarchy(ClassDef candidate) {
            ClassDef result = candidate;
            TypeAttr flags = candidate.GetAttributes();
            if ( isNestedType(flags) ) {
                ClassDef parent = getParentDef(candidate);
                if ( parent != null ) {
                    result = makeNestedClassDef(candidate, parent);
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the enclosing TypeDef by scanning the NestedClass table from row 1 and stopping at
        /// the first row whose nested type's Token matches the candidate's. Each scanned row costs
        /// one TypeDef read. Returns null when no row matches. Otherwise it returns the parent
        /// after its own nesting is resolved, which recurses until a non-nested type is reached.
        /// </summary>
        internal ClassDef getParentDef(ClassDef unresolvedNestedDef) {
            uint tableLen = fMetaDataInquisitor.getTableRowCount((uint)MDTable.NestedClass);
            bool found = false;
            ClassDef result = null;
            for (uint i=1; i<=tableLen && !found; ++i) {
                byte[] row = fMetaDataInquisitor.getTableRow((uint)MDTable.NestedClass, i);
                MapReader nestedClassReader = new MapReader(this, row, MDTable.NestedClass, i);
                // Successive GetColumnValue calls step through the row's columns: first the nested
                // type's TypeDef index, then the enclosing type's.
                uint nestedClassIx = nestedClassReader.GetColumnValue();
                ClassDef nestedClass = getClassDef(nestedClassIx);
                // Comparison is by token, because each getClassDef call builds a new object.
                if ( nestedClass.Token() == unresolvedNestedDef.Token() ) {
                    uint enclosingClassIx = nestedClassReader.GetColumnValue();
                    result = getClassDef(enclosingClassIx);
                    found = true;
                }
            }
            if (result != null) {
                result = makeNestedHierarchy(result);
            }
            return result;
        }

        /// <summary>
        /// Reads a TypeDef row directly without resolving nesting, so getParentDef can inspect rows
        /// without recursing through GetMetaDataElement.
        /// </summary>
        internal ClassDef getClassDef(uint rowIx) {
            MetaDataReader reader = new MetaDataReader(this, (uint)MDTable.TypeDef,rowIx);
            return ClassDef.Read(reader, getCurrentAssemblyRef(), rowIx);
        }
        
        internal NestedClassDef makeNestedClassDef(ClassDef nested, ClassDef parent ) {
            return nested.MakeNestedClass(parent);
        }
        
        /// <summary>
        /// Checks the three visibility bits of the type attributes. Under ECMA-335, values 2 to 7
        /// are the nested visibilities, while 0 and 1 belong to top-level types and return false.
        /// For example, attributes 0x00100002 mask to 2 and count as nested.
        /// </summary>
        internal bool isNestedType(TypeAttr attrs) {
            uint visibility = ((uint)attrs & 0x00000007);
            bool isNestedPrivateType = (visibility == 0x00000003); 
            bool isNestedPublicType = (visibility == 0x00000002); 
            bool isNestedFamilyType = (visibility == 0x00000004); 
            bool isNestedAssemblyType = (visibility == 0x00000005); 
            bool isNestedFamilyANDAssemType = (visibility == 0x00000006);
            bool isNestedFamilyORAssemType = (visibility == 0x00000007);
           
            return 
                isNestedPrivateType
                || isNestedPublicType
                || isNestedFamilyType
                || isNestedAssemblyType
                || isNestedFamilyANDAssemType
                || isNestedFamilyORAssemType;
        }

        /// <summary>
        /// Decides whether string heap indices are small or large: forceLargeIndices overrides
        /// everything, and otherwise large indices are needed once the heap size exceeds
        /// MetaData.maxSmlIxSize.
        /// </summary>
        internal bool largeStringIndices()
        {
            if (fMetaDataInquisitor.forceLargeIndices())
            {
                return true;
            }
            uint stringHeapSize = fMetaDataInquisitor.getStringHeapSize();
            return (stringHeapSize > MetaData.maxSmlIxSize);
        }

        /// <summary>
        /// Same test as largeStringIndices, applied to the blob heap size.
        /// </summary>
        internal bool largeBlobIndices()
        {
            if (fMetaDataInquisitor.forceLargeIndices())
            {
                return true;
            }
            uint blobHeapSize = fMetaDataInquisitor.getBlobHeapSize();
            return (blobHeapSize > MetaData.maxSmlIxSize);
        }

        /// <summary>
        /// Same test as largeStringIndices, applied to the guid heap size.
        /// </summary>
        internal bool largeGuidIndices()
        {
            if (fMetaDataInquisitor.forceLargeIndices())
            {
                return true;
            }
            uint guidHeapSize = fMetaDataInquisitor.getGuidHeapSize();
            return (guidHeapSize > MetaData.maxSmlIxSize);
        }

        /// <summary>
        /// Same test, using the row count of one table, for indices into that table.
        /// </summary>
        internal bool largeTableIndices(MDTable tableIx)
        {
            if (fMetaDataInquisitor.forceLargeIndices())
            {
                return true;
            }
            uint tableSize = fMetaDataInquisitor.getTableRowCount((uint)tableIx);
            return (tableSize > MetaData.maxSmlIxSize);
        }

        /// <summary>
        /// A coded index is large if any table it can point at has more rows than that coded
        /// index's limit in CIxMaxMap. That limit is separate from maxSmlIxSize because the tag
        /// bits share the index's width.
        /// </summary>
        internal bool largeCodedIndices(CIx codedIx)
        {
            if (fMetaDataInquisitor.forceLargeIndices())
            {
                return true;
            }

            bool isLarge = false;
            int mapIdx = (int)codedIx;
            for (int i=0; i<MetaData.CIxTables[mapIdx].Length; ++i)
            {
                uint tableIx = (uint)MetaData.CIxTables[mapIdx][i];
                // Once one table is found too large, the short-circuit skips the row counts of the
                // remaining tables.
                isLarge = isLarge || (fMetaDataInquisitor.getTableRowCount(tableIx) > MetaData.CIxMaxMap[mapIdx]);
            }

            return isLarge;

        }

        /// <summary>
        /// Each of these overrides looks up blob bytes by heap index and parses them with a new
        /// BlobReader that is given this reader.
        /// </summary>
        internal override Type GetBlobType(uint blobIx)
        {
            byte [] blobBytes = getBlob(blobIx);
            BlobReader blobReader = new BlobReader(this, blobBytes);
            return blobReader.GetBlobType();
        }

        internal override Type GetFieldType(uint blobIx)
        {
            byte [] blobBytes = getBlob(blobIx);
            BlobReader blobReader = new BlobReader(this, blobBytes);
            return blobReader.GetFieldType();
        }

        internal override MethSig ReadMethSig(Method thisMeth, uint blobIx)
        {
            byte [] blobBytes = getBlob(blobIx);
            BlobReader blobReader = new BlobReader(this, blobBytes);
            return blobReader.ReadMethSig(thisMeth, false);
        }

        internal override MethSig ReadMethSig(Method thisMeth, string name, uint blobIx)
        {
            byte [] blobBytes = getBlob(blobIx);
            BlobReader blobReader = new BlobReader(this, blobBytes);
            return blobReader.ReadMethSig(thisMeth, name);
        }

        internal override Type[] ReadMethSpecSig(uint blobIx)
        {
            byte [] blobBytes = getBlob(blobIx);
            BlobReader blobReader = new BlobReader(this, blobBytes);
            return blobReader.ReadMethSpecSig();
        }

        internal override Local[] ReadLocalSig(uint sigIx)
        {
            byte [] blobBytes = getBlob(sigIx);
            BlobReader blobReader = new BlobReader(this, blobBytes);
            return blobReader.ReadLocalSig();
        }

        /// <summary>
        /// The token goes through GetTokenElement, so a TypeDef token yields a class with its
        /// nesting already resolved; the cast requires the token to name a TypeDef.
        /// </summary>
        internal ClassDef FindClassDefByName(string nameSpace, string name)
        {
            uint token = fMetaDataInquisitor.findTypeDefTokenByName(nameSpace, name);
            return (ClassDef) GetTokenElement(token);
        }

        /// <summary>
        /// Asks the inquisitor for the token of the type owning a Method row and returns that
        /// type's element, or null when the token's row part is zero.
        /// </summary>
        private Class GetParentForMethod(uint rowIx)
        {
            uint typeToken = getTypeTokenForMethod(rowIx);
            if ((typeToken & FileImage.ElementMask) == 0)
            {
                // we have a TypeDef and not a class
                return null;
            }
            return (Class)GetTokenElement(typeToken);
        }

        /// <summary>
        /// Same lookup as GetParentForMethod, for the type owning a Field row.
        /// </summary>
        private Class GetParentForField(uint rowIx)
        {
            uint typeToken = getTypeTokenForField(rowIx);
            if ((typeToken & FileImage.ElementMask) == 0)
            {
                // we have a TypeDef and not a class
                return null;
            }
            return (Class)GetTokenElement(typeToken);
        }

        /// <summary>
        /// Splits a metadata token: the TableMask bits shifted right by 24 give the table number,
        /// and the ElementMask bits give the row.
        /// </summary>
        private MetaDataElement GetTokenElement(uint token)
        {
            uint tableIx = (token & FileImage.TableMask) >> 24;
            uint rowIx = token & FileImage.ElementMask;
            return GetMetaDataElement(tableIx, rowIx);
        }

        /// <summary>
        /// Row 0 is the null reference in metadata, so it yields null without reading anything.
        /// </summary>
        internal override MetaDataElement GetElement(MDTable tabIx, uint ix)
        {
            if (ix == 0)
            {
                return null;
            }
            return GetMetaDataElement((uint) tabIx, ix);
        }

        /// <summary>
        /// Decodes a coded index: the low tag bits, masked by the CIxBitMasks entry for this code's
        /// shift, pick the target table from CIxTables, and the bits above them are the row. For
        /// example, if the shift is 2 and the mask keeps the low two bits, ix 0x0D (binary 1101)
        /// gives tag 1, the second table in the list, and row 3. A row of 0 returns null.
        /// </summary>
        internal override MetaDataElement GetCodedElement(CIx code, uint ix)
        {
            uint mask = MetaData.CIxBitMasks[MetaData.CIxShiftMap[(int)code]];
            int tabIx = MetaData.CIxTables[(int)code][(int)(ix & mask)];
            ix >>= MetaData.CIxShiftMap[(int)code];

            if (ix == 0u)
            {
                return null;
            }
            return GetMetaDataElement((uint) tabIx, ix);
        }

        /// <summary>
        /// Reads one row and builds the matching element. Nothing is cached, so each call yields a
        /// new object. Tables this reader does not handle go to the assertion helpers, and an
        /// unknown table number throws PEFileException.
        /// </summary>
        internal MetaDataElement GetMetaDataElement(uint tableIx, uint rowIx)
        {
            MetaDataReader reader = new MetaDataReader(this, tableIx, rowIx);
            MetaDataElement result = null;
            switch ((MDTable)tableIx) 
            {
                case MDTable.Assembly :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the Assembly metadata table is not yet implemented");
                    break;
                case MDTable.AssemblyOS :
                case MDTable.AssemblyProcessor :
                case MDTable.AssemblyRefOS :
                case MDTable.AssemblyRefProcessor :
                    com.melsabex.wilyassert.Assertion.melsabexFail("These metadata tables should never be referenced from the IL");
                    break;
                case MDTable.AssemblyRef :
                    result = AssemblyRef.Read(reader, rowIx);
                    break;
                case MDTable.ClassLayout :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the ClassLayout metadata table is not yet implemented");
                    break;
                case MDTable.Constant :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the Constant metadata table is not yet implemented");
                    break;
                case MDTable.CustomAttribute :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the CustomAttribute metadata table is not yet implemented");
                    break;
                case MDTable.DeclSecurity :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the DeclSecurity metadata table is not yet implemented");
                    break;
                case MDTable.Event :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the Event metadata table is not yet implemented");
                    break;
                case MDTable.EventMap :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the EventMap metadata table is not yet implemented");
                    break;
                case MDTable.ExportedType :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the ExportedType metadata table is not yet implemented");
                    break;
                case MDTable.Field :
                {
                    // The owning type is looked up first so the field is created with its parent.
                    Class parent = GetParentForField(rowIx);
                    result = FieldDef.Read(reader, rowIx, parent);
                    break;
                }
                case MDTable.FieldLayout :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the FieldLayout metadata table is not yet implemented");
                    break;
                case MDTable.FieldMarshal :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the FieldMarshal metadata table is not yet implemented");
                    break;
                case MDTable.FieldRVA :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the FieldRVA metadata table is not yet implemented");
                    break;
                case MDTable.File :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the File metadata table is not yet implemented");
                    break;
                case MDTable.GenericParam :
                    result = GenericParam.Read(reader, rowIx);
                    break;
                case MDTable.GenericParamConstraint :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the GenericParamConstraint metadata table is not yet implemented");
                    break;
                case MDTable.ImplMap :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the ImplMap metadata table is not yet implemented");
                    break;
                case MDTable.InterfaceImpl :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the InterfaceImpl metadata table is not yet implemented");
                    break;
                case MDTable.ManifestResource :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the ManifestResource metadata table is not yet implemented");
                    break;
                case MDTable.MemberRef :
                    result = Member.ReadMember(reader, rowIx); 
                    break;
                case MDTable.Method :
                {
                    // The owning type is looked up first so the method is created with its parent.
                    Class parent = GetParentForMethod(rowIx);
                    result = MethodDef.Read(reader, rowIx, parent);
                    break;
                }
                case MDTable.MethodImpl :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the MethodImpl metadata table is not yet implemented");
                    break;
                case MDTable.MethodSemantics :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the MethodSemantics metadata table is not yet implemented");
                    break;
                case MDTable.MethodSpec :
                    result = MethodSpec.Read(reader, rowIx);
                    break;
                case MDTable.Module :
                    result = Module.Read(reader, rowIx);
                    break;
                case MDTable.ModuleRef :
                    result = ModuleRef.Read(reader, rowIx);
                    break;
                case MDTable.NestedClass :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the NestedClass metadata table is not yet implemented");
                    break;
                case MDTable.Param :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the Param metadata table is not yet implemented");
                    break;
                case MDTable.Property :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the Property metadata table is not yet implemented");
                    break;
                case MDTable.PropertyMap :
                    com.melsabex.wilyassert.Assertion.unimplemented("Support for the PropertyMap metadata table is not yet implemented");
                    break;
                case MDTable.StandAloneSig :
                    result = Signature.Read(reader, rowIx);
                    break;
                case MDTable.TypeDef :
                {
                    // TypeDef rows get their enclosing classes attached, so nested types come back
                    // as NestedClassDef.
                    ClassDef classDef = ClassDef.Read(reader, getCurrentAssemblyRef(), rowIx);
                    result = makeNestedHierarchy(classDef);
                    break;
                }
                case MDTable.TypeRef :
                    result = ClassRef.Read(reader, rowIx);
                    break;
                case MDTable.TypeSpec :
                    result = TypeSpec.Read(reader, rowIx);
                    break;
                default : 
                    throw new PEFileException("Unknown MetaData Table Type");
            }   
            // Method-related elements that are read unresolved are resolved at once against this
            // reader; any other unresolved element must be an AssemblyRef or a Module.
            if (result.unresolved)
            {
                if (result is MethodMetaDataElement)
                {
                    ((MethodMetaDataElement)result).Resolve(this);
                }
                else
                {
                    melsabex.wilyassert.Assertion.melsabexAssert( (result is AssemblyRef || result is Module), "unexpected meta data type "+result.GetType());
                }
            }
            return result;
        }

        /// <summary>
        /// Signature replacement is rejected through the unimplemented assertion.
        /// </summary>
        internal override void ReplaceSig(Signature sig, Type sigType)
        {
            com.melsabex.wilyassert.Assertion.unimplemented("replacing a signature is not supported");
        }

        /// <summary>
        /// Table insertion is rejected through the unimplemented assertion.
        /// </summary>
        internal override void InsertInTable(MDTable tabIx, uint ix, MetaDataElement elem)
        {
            com.melsabex.wilyassert.Assertion.unimplemented("inserting into metadata tables is not supported");
        }

        /// <summary>
        /// This base overload reads nothing and only asserts that rva is zero; bodies are parsed by
        /// the private overload through ScopedReadByteCodes.
        /// </summary>
        public override void ReadByteCodes(MethodDef meth, uint rva)
        {
            com.melsabex.wilyassert.Assertion.melsabexAssert(rva == 0, "ReadByteCodes called with a non-zero rva");
        }

        /// <summary>
        /// Parses the whole body from the start of the stream: a tiny or fat header, the
        /// instructions, then for fat bodies any exception-handler sections, and finally the local
        /// signature. The instructions are decoded first but handed to codeBuffer only after the
        /// clauses and locals have been added.
        /// </summary>
        private void ReadByteCodes(MethodDef meth)
        {
            if (Diag.DiagOn)
            {
                Console.WriteLine("ILReader::ReadByteCodes called");
            }
            // Rewinding makes every read of this reader start from the header.
            BaseStream.Seek(0, SeekOrigin.Begin);
            CILInstructions codeBuffer = meth.CreateCodeBuffer();
            uint flags = ReadByte();
            uint format = flags & CILInstructions.FormatMask;
            if (Diag.DiagOn)
            {
                Console.WriteLine("code header format = " + Hex.Byte((int)flags));
            }
            uint codeSize = 0;
            if (format == CILInstructions.TinyFormat) 
            {
                // A tiny header keeps the code size in its upper six bits; for example, header
                // byte 0x1E gives 0x1E >> 2 = 7 bytes of code.
                codeSize = flags >> 2;
                if (Diag.DiagOn)
                {
                    Console.WriteLine("Tiny Format, code size = " + codeSize);
                }
                // Tiny bodies carry no max-stack field, so the ECMA-335 default of 8 is set; this
                // path reads no locals and no exception sections.
                meth.SetMaxStack(8);
                codeBuffer.SetAndResolveInstructions(DoByteCodes(codeSize, meth));
            } 
            else if (format == CILInstructions.FatFormat) 
            {
                // Skips the second header byte; only flag bits in the first byte are tested below.
                ReadByte();
                bool initLocals = (flags & CILInstructions.InitLocals) != 0;
                bool moreSects = (flags & CILInstructions.MoreSects) != 0;
                meth.SetMaxStack(ReadUInt16());
                codeSize = ReadUInt32();
                if (Diag.DiagOn)
                {
                    Console.WriteLine("Fat Format, code size = " + codeSize);
                }
                // Token of the StandAloneSig row describing the locals, or 0 when there are none;
                // it is resolved only after the sections are read.
                uint localVarSig = ReadUInt32();
                CILInstruction[] code = DoByteCodes(codeSize, meth);
                while ( moreSects ) 
                {
		    // Each extra section starts on a four-byte boundary of the stream; at position 13, for
		    // example, 3 padding bytes are skipped to reach 16.
		    long pos = BaseStream.Position;
		    if ( pos% 4 != 0 ) {
			long pad = (4 - pos%4);
			for ( int padIx = 0 ; padIx < pad ; padIx++ ) {
			    ReadByte();
			}
		    }

                    uint sectionFlags = ReadByte();
                    moreSects = ((sectionFlags & CILInstructions.SectMoreSects) != 0);
                    bool sectFatFormat = ((sectionFlags & CILInstructions.SectFatFormat) != 0);
                    if ( sectFatFormat ) {
                        codeBuffer.ForceFatExceptionFormat();
                    }
                    // Only exception-handler sections are accepted; any other section kind throws.
                    if ((sectionFlags & CILInstructions.EHTable) == 0)
                    {
                        throw new Exception("Section not an Exception Handler Table");
                    }
                    int dataSize;
                    // Fat sections store a three-byte little-endian data size after the flag byte;
                    // small sections store one byte followed by two bytes that are skipped.
                    if (sectFatFormat) {
                        dataSize = ReadByte() + (ReadByte() << 8) + (ReadByte() << 16);
                    } else {
                        dataSize = ReadByte();
                        ReadByte();
                        ReadByte();
                    }                                        
                    
                    // Integer division by the clause size turns the data size into a clause count,
                    // dropping any remainder.
                    int ehClauseCount = dataSize;
                    if ( sectFatFormat ) {
                        ehClauseCount /= CILInstructions.FatEHClauseSize;
                    }  
                    else {
                        ehClauseCount /= CILInstructions.SmallEHClauseSize;
                    }
                        
                    // A small clause reads 2+2+1+2+1 bytes before its token, and a fat clause
                    // reads five 4-byte fields; both end with a 4-byte class token or filter
                    // offset.
                    for ( int clauseIx=0 ; clauseIx<ehClauseCount ; clauseIx++ ) {
                        EHClauseType clauseType;
                        if ( sectFatFormat ) {
                            clauseType = (EHClauseType)ReadUInt32();
                        }
                        else {
                            clauseType = (EHClauseType)ReadUInt16();
                        }
                        uint tryOffset=0;
                        uint tryLength=0;
                        uint handlerOffset=0;
                        uint handlerLength=0;
                        if ( sectFatFormat ) {
                            tryOffset = ReadUInt32();
                            tryLength = ReadUInt32();
                            handlerOffset = ReadUInt32();
                            handlerLength = ReadUInt32();
                        } else {
                            tryOffset = ReadUInt16();
                            tryLength = ReadByte();
                            handlerOffset = ReadUInt16();
                            handlerLength = ReadByte();
                        }
                        EHClause clause = new EHClause(clauseType, tryOffset, tryLength, handlerOffset, handlerLength);
                        // index records the last of the final four bytes that was read
                        // successfully, so the fallback knows how many are missing; it stays
                        // kUnknownIndex if even the first read fails.
                        uint index = kUnknownIndex;
                        byte[] fourByte = new byte[4];
                        try {
                            fourByte[0] = ReadByte();
                            index = 0;
                            fourByte[1] = ReadByte();
                            index = 1;
                            fourByte[2] = ReadByte();
                            index = 2;
                            fourByte[3] = ReadByte();
                        

                            uint token = BitConverter.ToUInt32(fourByte, 0);
                            // For typed exception clauses the four bytes are a class token; for
                            // every other kind they are stored as the filter offset.
                            if (clauseType == EHClauseType.Exception)
                            {
                                clause.ClassToken(GetTokenElement(token));
                            } else {
                                clause.FilterOffset(token);
                            }
                        } catch ( EndOfStreamException ) {
                            PERWAPILog.log("ILReader: ReadByteCodes: Trying to read last 4 bytes. Last successful byte read was at position " + index);
                            PERWAPILog.log("ILReader: ReadByteCodes threw an EndOfStreamException while reading method bytes for method " + meth.NameString() + ". A callback will be made to fetch the needed extra bytes from the profiler");
                            byte[] appended = new byte[4];
                            if (index == kUnknownIndex) {
                                appended = ByteSignUtils.convertSByteToByte(getMoreMethodBytes(4));
                            } else {
                                byte[] extra = ByteSignUtils.convertSByteToByte(getMoreMethodBytes(4-index-1));
                                for ( uint k=0; k<= index; ++k) {
                                    appended[k] = fourByte[k];
                                }
                                for (uint i=index+1; i<4; ++i) {
                                    appended[i] = extra[(i-index)-1];
                                }
                            }
                            uint token = BitConverter.ToUInt32(appended, 0);
                            if (clauseType == EHClauseType.Exception)
                            {
                                clause.ClassToken(GetTokenElement(token));
                            } else {
                                clause.FilterOffset(token);
                            }
                            PERWAPILog.log("ILReader: ReadByteCodes successfully fetched the needed bytes from native profiler for method " + meth.NameString());
                        }
                        codeBuffer.AddEHClause(clause);
                    }
                }
                // With a local signature token, the signature row is read, resolved against this
                // method, and its locals are added with the initLocals flag; otherwise only the
                // flag is recorded.
                if (localVarSig != 0)
                {
                    if (Diag.DiagOn)
                    {
                        Console.WriteLine("locVarSig != 0");
                    }
                    LocalSig localSig = (LocalSig)GetTokenElement(localVarSig);
                    localSig.Resolve(this, meth);
                    meth.AddLocals(localSig.GetLocals(), initLocals);
                }
                else
                {
                    meth.SetInitLocalsFlag(initLocals);
                }
                codeBuffer.SetAndResolveInstructions(code);
                // The code buffer is marked fat for every body that arrived with a fat header.
                codeBuffer.ForceFatFormat();
            } else {
                throw new Exception("byte code format error");
            }
            // Any bytes after the parsed body are copied into fBuffer for getExcessBuffer; when
            // the stream ends exactly at the body, fBuffer keeps its previous value.
            if ( BaseStream.Position != BaseStream.Length ) {
                int leftOver = (int)(BaseStream.Length - BaseStream.Position);
                fBuffer = new byte[leftOver];
                int bytesRead = BaseStream.Read(fBuffer, 0, leftOver);
                com.melsabex.wilyassert.Assertion.melsabexAssert(bytesRead == leftOver);
            }
        }

        /// <summary>
        /// Decodes len bytes of CIL into instructions, with count tracking the bytes consumed so
        /// the loop stops once the header's code size is reached. Each branch must add its operand
        /// size to count, or the loop would stop early or read past the code.
        /// </summary>
        private CILInstruction[] DoByteCodes(uint len, MethodDef thisMeth)
        {
            uint count = 0;
            ArrayList instructions = new ArrayList();
            while (count < len)
            {
                uint opcode = ReadByte();
                count++;
                IType instrType = IType.op;
                // 0xFE prefixes a two-byte opcode: 0xFE followed by 0x01, for example, becomes
                // 0xFE01, and its kind is looked up in longInstrMap by the second byte.
                if (opcode == 0xFE) 
                { // two-byte opcode
                    uint opcode2 = ReadByte();
                    count++;
                    opcode = ((opcode << 8) + opcode2);
                    instrType = FileImage.longInstrMap[opcode2];
                } 
                else 
                { // single-byte opcode
                    instrType = FileImage.instrMap[opcode];
                }
                if (Diag.DiagOn)
                {
                    Console.WriteLine("Got instruction type " + instrType);
                }
                CILInstruction ins = null;
                if (instrType == IType.specialOp) 
                {
                    // Most special operands are 4 bytes, so 4 is added up front; the cases with
                    // 8-byte operands add 4 more, and switch adds 4 per label.
                    count += 4;
                    if (Diag.DiagOn)
                    {
                        Console.WriteLine("Got instruction " + Hex.Byte((int)opcode));
                    }
                    switch (opcode) 
                    {
                        case (uint)SpecialOp.ldc_i8 : // ldc.i8
                            ins = new LongInstr((SpecialOp)opcode, ReadInt64());
                            count += 4;
                            break;
                        case (uint)SpecialOp.ldc_r4 : // ldc.r4
                            ins = new FloatInstr((SpecialOp)opcode, ReadSingle());
                            break;
                        case (uint)SpecialOp.ldc_r8 : // ldc.r8
                            ins = new DoubleInstr((SpecialOp)opcode, ReadDouble());
                            count += 4;
                            break;
                        case (uint)SpecialOp.calli : // calli
                        {
                            MetaDataElement elem = GetTokenElement(ReadUInt32());
                            ins = new SigInstr((SpecialOp)opcode, (CalliSig)elem);
                            break;
                        }
                        case (uint)SpecialOp.Switch : // switch
                        {
                            // A switch with 3 labels consumes 1 opcode byte, a 4-byte count and 12
                            // bytes of targets, 17 bytes in all.
                            uint numLabels = ReadUInt32();
                            int[] targets = new int[numLabels];
                            for (uint j = 0; j < numLabels; j++)
                            {
                                targets[j] = ReadInt32();
                            }
                            count += numLabels * 4;
                            ins = new SwitchInstr(targets);
                            break;
                        }
                        case (uint)SpecialOp.ldstr : // ldstr
                        {
                            uint strIx = ReadUInt32();
                            // Only the row part of the user-string token is kept and used as the
                            // heap index.
                            strIx &= FileImage.ElementMask;
                            ins = new StringInstr((SpecialOp)opcode, getUserString(strIx), strIx);
                            break;
                        }
                        case 0xD0 : // ldtoken
                        {
                            // The kind of element behind the token decides which instruction class
                            // wraps it.
                            MetaDataElement elem = GetTokenElement(ReadUInt32());
                            if (elem is Method)
                            {
                                ins = new MethInstr((MethodOp)opcode, (Method)elem);
                            } 
                            else  if (elem is Field)
                            {
                                ins = new FieldInstr((FieldOp)opcode, (Field)elem);
                            } 
                            else
                            {
                                ins = new TypeInstr((TypeOp)opcode, (Type)elem);
                            }
                            break;
                        }
                    }
                } 
                else if (instrType == IType.branchOp) 
                {
                    if (Diag.DiagOn)
                    {
                        Console.WriteLine("Got instruction " + Hex.Byte((int)opcode));
                    }
                    // short branches (below br) and leave.s take a one-byte offset
                    if (opcode < 0x38 || opcode == 0xDE) 
                    {
                        ins = new BranchInstr(opcode, (int)ReadSByte());
                        count++;
                    } 
                    else 
                    {
                        ins = new BranchInstr(opcode, ReadInt32());
                        count += 4;
                    }
                } 
                else 
                {
                    if (Diag.DiagOn)
                    {
                        Console.Write(Hex.Byte((int)opcode));
                    }
                    switch (instrType) 
                    {
                        // Plain ops have no operand, so count is not advanced.
                        case IType.op :
                            if (Diag.DiagOn)
                            {
                                Console.WriteLine("Got instruction " + 
                                    (Op)opcode);
                            }
                            ins = new Instr((Op)opcode);
                            break;
                        case IType.methOp :
                            if (Diag.DiagOn)
                            {
                                Console.WriteLine("Got instruction " + 
                                    (MethodOp) opcode);
                            }
                            ins = new MethInstr((MethodOp) opcode, (Method)GetTokenElement(ReadUInt32()));
                            count += 4;
                            break;
                        case IType.typeOp :
                            if (Diag.DiagOn)
                            {
                                Console.WriteLine("Got instruction " + (TypeOp) opcode);
                            }
                            uint typetok = ReadUInt32();
                            Type type = (Type)GetTokenElement(typetok);
                            // A generic parameter type spec is replaced by the matching
                            // GenericParam of the method being read.
                            if ( type is GenericParTypeSpec ) {
                                type = ((GenericParTypeSpec)type).GetGenericParam(thisMeth);
                            }
                            ins = new TypeInstr((TypeOp) opcode, type);
                            count += 4;
                            break;
                        case IType.fieldOp :
                            if (Diag.DiagOn)
                            {
                                Console.WriteLine("Got instruction " + (FieldOp) opcode);
                            }
                            ins = new FieldInstr((FieldOp) opcode, (Field)GetTokenElement(ReadUInt32()));
                            count += 4;
                            break;
                        // Immediate operands: int8 and uint8 read one byte, uint16 reads two, and
                        // int32 reads four, matching the count increments.
                        case IType.int8Op :
                            ins = new IntInstr((IntOp) opcode, ReadSByte());
                            count++;
                            break;
                        case IType.uint8Op :
                            ins = new UIntInstr((IntOp) opcode, ReadByte());
                            count++;
                            break;
                        case IType.uint16Op :
                            ins = new UIntInstr((IntOp) opcode, ReadUInt16());
                            count += 2;
                            break;
                        case IType.int32Op :
                            ins = new IntInstr((IntOp) opcode, ReadInt32());
                            count += 4;
                            break;
                    }
                }
                // An opcode the special switch does not match leaves ins null; it is still
                // appended, and only Resolve is skipped.
                if (ins != null)
                {
                    ins.Resolve();
                }
                instructions.Add(ins);
            }
            // Copies the ArrayList into a typed array in decode order.
            CILInstruction[] instsArray = new CILInstruction[instructions.Count];
            for (int i = 0; i < instsArray.Length; i++)
            {
                instsArray[i] = (CILInstruction)instructions[i];
            }
            return instsArray;
        }

    }

}

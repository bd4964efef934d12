/*
 * Decodes one .NET method body, handed over as raw IL bytes by a native profiler host, into a
 * MethodDef with its instructions, exception clauses and locals. Each metadata lookup the decoder
 * makes goes to the IMetaDataInquisitor host instead of a file image: heaps, table rows, row
 * counts and owner tokens. GetMetaDataElement turns a table and row into a typed element,
 * resolving method elements and building nesting chains for type definitions. A caller first
 * builds the method shell with GetBackingMethod, then calls ScopedReadByteCodes, which sets the
 * class and method scopes, parses the header, instructions and sections from the stream opened on
 * the constructor's bytes, and clears the scopes again. The add methods work the other way: they
 * write new type, method, attribute, string and local signature entries into the host's tables and
 * store the rows it returns.
 */
using System;
using System.IO;
using System.Collections;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib {
    using com.melsabex.wilyassert;
    using com.melsabex.util; 
    using com.melsabex.util.classfile;
    using com.melsabex.diagnos.personality.dotnet.common;

    /// <summary>Class that translates from the IL Array of byte codes reading it in as a set of IL</summary>
    internal class ILReader : MethodReader 
    {
        /// <summary>
        /// Sentinel for lastSuccessfulByteReadIndex in ReadByteCodes, meaning none of the four
        /// token bytes has been read yet; it lies outside the valid indexes 0 to 3.
        /// </summary>
        const uint kUnknownIndex = 9999;
        /// <summary>
        /// Host source of all metadata (heaps, tables, row counts, the current method's signature
        /// and flags) and the place where new references are written.
        /// </summary>
        readonly IMetaDataInquisitor fMetaDataInquisitor;
        /// <summary>
        /// Supplies the assembly name for getCurrentAssemblyRef, so each TypeDef read here is
        /// scoped to that one assembly.
        /// </summary>
        readonly IModeledClass fModeledClass;
        readonly IModeledMethod fModeledMethod;
        /// <summary>
        /// Holds bytes left in the stream after a method body and its sections are parsed; it stays
        /// a zero-length array unless ReadByteCodes finds such a remainder.
        /// </summary>
        byte[] fBuffer;

        /// <param name="inquisitor"> A handle to the native profiler which contains all the necessary information</param>
        /// <param name="modeledClass"> The full .NET class name (namespace and all) containing the method for which ILReader should be invoked </param>
        /// <param name="modeledMethod"> The C# method representation to read through ILReader </param>
        /// <param name="methodBytes"> The IL bytes pertaining to the method, retrieved from the native profiler </param>
        internal ILReader(IMetaDataInquisitor inquisitor, IModeledClass modeledClass, IModeledMethod modeledMethod, byte[] methodBytes) : base(new MemoryStream(methodBytes)) 
        {
            fMetaDataInquisitor = inquisitor;
            fModeledClass = modeledClass;
            fModeledMethod = modeledMethod;
            // Starting with an empty array rather than null lets callers of getExcessBuffer read
            // Length without a null check.
            fBuffer = new byte[0];
        }
        
        /// <summary> Translates the information provided by the native agent into a perwapi BackendMethod, to be handled by our bytecode-processing infrastructure. 
        /// As most of the underlying information requests must go through the native agent, a lot of the work occurs in 
        /// ILReader.GetMetaDataElement</summary>
        public BackendMethod GetBackingMethod(IModeledClass modeledClass, IModeledMethod modeledMethod) 
        {
            // The container name becomes the assembly reference, so the class shell is scoped to
            // the assembly the host reports rather than to a parsed file.
            string assemblyName = modeledClass.getClassName().getContainerName().getNameString();
            AssemblyRef thisAssembly = new AssemblyRef(assemblyName);
            string namespaceName = modeledClass.getClassName().getPackageName().getNameString();
            string className = modeledClass.getClassName().getNameString();
            ClassDef parent = ClassDefFactory.makeClassDef(thisAssembly, namespaceName, className);

            // Class generic parameters come from the host's count and are attached before the
            // MethodDef is built on this parent.
            addGenericParameters(parent);
            if (modeledClass.isValueType()) 
            {
                parent.MakeValueClass();
            }

            string name = modeledMethod.getMethodName().getNameString();
            // Signature bytes and flags come from the host for the method it is currently working
            // on, not from modeledMethod; only the name is taken from that argument.
            byte[] signatureBytes = fMetaDataInquisitor.getMethodSignatureBytes();
            ushort flags = fMetaDataInquisitor.getMethodFlags();
            // The BlobReader is bound to this reader, so type tokens inside the signature resolve
            // through GetMetaDataElement and the host.
            BlobReader br = new BlobReader(this, signatureBytes);
            MethSig ms = br.ReadMethSig(null, name);
            MethodDef method = new MethodDef(parent, ms, flags);
            // Method generic parameters use the host's method count; a count of zero leaves the
            // method without any.
            addGenericParameters(method);
            
            return new BackendMethod(this, method);
        }

        public void ScopedReadByteCodes(MethodDef method) 
        {
            // ReadByteCodes runs with these base-reader scopes set, and both are reset to null
            // afterwards so a later read does not see this method's class or method.
            currentClassScope = method.GetParentClass();
            currentMethodScope = method;
            ReadByteCodes(method);
            currentClassScope = null;
            currentMethodScope = null;
        }
        
        private void addGenericParameters(ClassDef cls) 
        {
            // The count comes from the host, not from cls, and no array is set when it is zero;
            // each GenericParam gets a null first argument and its position, so three parameters
            // get 0, 1 and 2.
            uint genericParamCount = getGenericClassParameterCount();
            if (genericParamCount > 0) 
            {
                GenericParam[] genericParams = new GenericParam[genericParamCount];
                for (int i = 0; i < genericParamCount; ++i) 
                {
                    genericParams[i] = new GenericParam(null, cls, i);
                }
                cls.SetGenericParams(genericParams);
            }
        }
        
        private void addGenericParameters(Method method) 
        {
            // Same as the class overload, but it uses the host's method generic count and makes
            // the method the owner.
            uint genericParamCount = getGenericMethodParameterCount();
            if (genericParamCount > 0) 
            {
                GenericParam[] genericParams = new GenericParam[genericParamCount];
                for (int i = 0; i < genericParamCount; ++i) 
                {
                    genericParams[i] = new GenericParam(null, method, i);
                }
                method.SetGenericParams(genericParams);
            }
        }
        
        /// <summary> Returns the bytes left over after the method body and its sections were read. </summary>
        internal byte[] getExcessBuffer() 
        {
            // Returns the array itself, not a copy; it holds data only when ReadByteCodes found
            // bytes beyond the last section.
            return fBuffer;
        }
        
        /// <summary>Taken from the fModeledClass object (IModeledClass) passed in through the constructor </summary>
        internal AssemblyRef getCurrentAssemblyRef() 
        {
            // A new AssemblyRef is built on every call, so two calls give distinct objects for the
            // same name.
            IContainerName containerName = fModeledClass.getClassName().getContainerName();
            return new AssemblyRef(containerName.getNameString());
        }

        #region Methods giving Perwapi access to MetaData Heap values (Strings, Blobs, and Guids)

        internal string getString(uint strIx) 
        {
            // Each heap accessor passes the raw heap index to the host unchanged and keeps no
            // cache in this class.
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

        #endregion
        
        #region Methods giving Perwapi access to MetaData Table values

        /// <summary>Returns the complete table entry for the table
        /// index given by tableIx, and the row index given by rowIx.
        /// </summary>
        public byte[] getTableRow(uint tableIx, uint rowIx) 
        {
            return fMetaDataInquisitor.getTableRow(tableIx, rowIx);
        }
        
        /// <summary>Returns the number of columns in the table given by tableIx.</summary>
        public uint getTableColumnCount(uint tableIx) 
        {
            return fMetaDataInquisitor.getTableColumnCount(tableIx);
        }
        
        /// <summary>Returns the column data for the column in the table given
        /// by tableIx, and colIx, and the rowIx</summary>
        public uint getColumn(uint tableIx, uint colIx, uint rowIx) 
        {
            return fMetaDataInquisitor.getColumn(tableIx, colIx, rowIx);
        }

        /// <summary>Returns a list of column values in the array cols, for table tableIx, row rowIx, and the method return value is the number of columns </summary>
        public uint getTableColumnData(uint tableIx, uint rowIx, ref uint[] cols) 
        {
            // cols is passed by ref, so the host may fill it or replace it; the returned count
            // says how many entries are valid.
            return fMetaDataInquisitor.getTableColumnData(tableIx, rowIx, ref cols);
        }
        
        /// <summary>Taken from the #US heap in the .NET assembly, which contains all the strings that are treated as different using the "ldstr" command in the IL </summary>
        private string getUserString(uint strIx) 
        {
            // strIx must already be a heap offset; DoByteCodes strips the token's table bits
            // before calling this.
            return fMetaDataInquisitor.getUserString(strIx);
        }

        private uint getTypeTokenForMethod(uint rowIx) 
        {
            // Returns the type token owning the method row; GetParentForMethod treats a token with
            // no row bits as having no parent.
            return fMetaDataInquisitor.getTypeTokenForMethod(rowIx);
        }
        
        private uint getTypeTokenForField(uint rowIx) 
        {
            return fMetaDataInquisitor.getTypeTokenForField(rowIx);
        }
        
        private uint getGenericClassParameterCount() 
        {
            // Generic counts describe the class and method the host is working on, whatever
            // ClassDef or Method is passed to addGenericParameters.
            return fMetaDataInquisitor.getGenericClassParameterCount();
        }
        
        private uint getGenericMethodParameterCount() 
        {
            return fMetaDataInquisitor.getGenericMethodParameterCount();
        }
        
        /// <summary> Fetches the next neededBytesSize method bytes from the native profiler, for when the method bytes
        /// read so far end before the method body does. </summary>
        private sbyte[] getMoreMethodBytes(uint neededBytesSize) 
        {
            // Returns signed bytes, so callers convert them with ByteSignUtils; ReadByteCodes
            // calls this only when the stream ends inside the last four bytes of an exception
            // clause.
            return fMetaDataInquisitor.getMoreMethodBytes( neededBytesSize); 
        }
        #endregion

        /// <summary> Adds local signature into host runtime metadata tables. </summary>
        internal uint addLocalSignature(LocalSig localSig) 
        {
            byte[] subvalue = localSig.SigBytes();
            // Only the encoded signature bytes reach the host, which returns the row it assigns.
            return fMetaDataInquisitor.addLocalSignature(subvalue);
        }

        /// <summary>Adds User string into host runtime metadata tables.</summary> 
        internal uint addUserString(string str) 
        {
            return fMetaDataInquisitor.addUserString(str);
        }

        internal void addTypeRef(Class type) 
        {
            // Registers a type reference only when the type still needs a host row; system
            // classes, definitions, value types that already have a row and ClassSpec instances
            // all return without a host call.
            if (type is SystemClass) { return; }
            if (type.isDef()) { return; }
            if (type.isValueType() && type.Row > 0) { return; }

            AssemblyRef scope;
            if (type is ClassRef) 
            {
                // Precondition: the scope must be an AssemblyRef, or the cast throws
                // InvalidCastException; the same holds for the ClassDef branch.
                scope = (AssemblyRef) ((ClassRef) type).GetScope();
            } 
            else if (type is ClassSpec) { return; } 
            else 
            {
                scope = (AssemblyRef) ((ClassDef) type).GetScope();
            }
            // The assembly identity is passed field by field, each version part narrowed to
            // ushort, together with the type name; the returned row is stored on the type, and
            // only value types are later skipped by that Row check.
            uint newRow = fMetaDataInquisitor.addTypeRef(scope.Name(), scope.GetKey(),
                (ushort) scope.MajorVersion(), (ushort) scope.MinorVersion(), (ushort) scope.BuildNumber(), (ushort) scope.RevisionNumber(), type.TypeName());
            type.Row = newRow;
        }

        /// <summary> Adds into the host environment's a method. Method should have already been added to its host class. </summary>
        internal void addMethodRef(Method method) 
        {
            // Precondition: the parent is a ClassRef whose scope is an AssemblyRef, or one of
            // these casts throws InvalidCastException.
            ClassRef type = (ClassRef) method.GetParent();
            AssemblyRef scope = (AssemblyRef) type.GetScope();
            
            // ClassRef return and parameter types are registered first, so each already has a host
            // row when TypeSig writes the signature bytes.
            Type retType = method.GetRetType();
            if (retType is ClassRef) { addTypeRef((ClassRef) retType); }
            Type[] parTypes = method.GetParTypes();
            int i;
            for (i = 0; i < parTypes.Length; i++) 
            {
                if (parTypes[i] is ClassRef) 
                {
                    addTypeRef((ClassRef) parTypes[i]);
                }
            }
            
            // TypeSig writes into a fresh stream, and those bytes go to the host with the
            // declaring assembly identity, type name and method name.
            MemoryStream ms = new MemoryStream();
            method.TypeSig(ms);
            byte[] sigval = ms.ToArray();
            uint newRow = fMetaDataInquisitor.addMethodRef(scope.Name(), scope.GetKey(),
                (ushort) scope.MajorVersion(), (ushort) scope.MinorVersion(), (ushort) scope.BuildNumber(), (ushort) scope.RevisionNumber(),
                type.TypeName(), method.Name(), sigval);
            method.Row = newRow;
        }


        /// <summary>
        /// Builds the same signature as addMethodRef and sends the blob val with it; the row the
        /// host returns is stored on the method and overwrites any row set before.
        /// </summary>
        internal void addCustomAttribute(Method method, byte[] val) 
        {
            ClassRef type = (ClassRef) method.GetParent();
            AssemblyRef scope = (AssemblyRef) type.GetScope();

            Type retType = method.GetRetType();
            if (retType is ClassRef) { addTypeRef((ClassRef) retType); }
            Type[] parTypes = method.GetParTypes();
            int i;
            for (i = 0; i < parTypes.Length; i++) 
            {
                if (parTypes[i] is ClassRef) 
                {
                    addTypeRef((ClassRef) parTypes[i]);
                }
            }
            MemoryStream ms = new MemoryStream();
            method.TypeSig(ms);
            byte[] sigval = ms.ToArray();
            uint newRow = fMetaDataInquisitor.addCustomAttribute(scope.Name(), scope.GetKey(),
                (ushort) scope.MajorVersion(), (ushort) scope.MinorVersion(), (ushort) scope.BuildNumber(), (ushort) scope.RevisionNumber(),
                type.TypeName(), method.Name(), sigval, val);
            method.Row = newRow;
        }

        internal ClassDef makeNestedHierarchy(ClassDef candidate) 
        {
            // Starts from the candidate itself, so a non-nested type, or a nested one whose
            // enclosing row is not found, comes back unchanged.
            ClassDef separate = candidate;
            TypeAttr attrs = candidate.GetAttributes();
            if (isNestedType(attrs)) 
            {
                // getParentDef calls back into this method for the enclosing type, so a type
                // nested two deep gets a chain of two NestedClassDef wrappers up to its top-level
                // type.
                ClassDef cd = getParentDef(candidate);
                if (cd != null) 
                {
                    separate = makeNestedClassDef(candidate, cd);
                }
            }
            return separate;
        }


        #region private methods
        internal ClassDef getParentDef(ClassDef unresolvedNestedDef) 
        {
            // Scans NestedClass rows from 1 upward and stops at the first match; each visited row
            // costs one host row read and one TypeDef read, and this repeats at every nesting
            // level.
            uint nestedTableRowCount = fMetaDataInquisitor.getTableRowCount( (uint)MDTable.NestedClass);
            bool foundParent = false; 
            ClassDef parent = null;
            for (uint i = 1; (i <= nestedTableRowCount) && !foundParent; i++) 
            {                 
                byte[] bytes = fMetaDataInquisitor.getTableRow((uint)MDTable.NestedClass, i);
                MapReader mr = new MapReader(this, bytes, MDTable.NestedClass, i);
                // MapReader yields columns in order, so the first call gives the nested TypeDef
                // row and the second, taken only on a match, gives the enclosing row.
                uint nestColVal = mr.GetColumnValue();
                ClassDef nestedClass = getClassDef(nestColVal);
                // Types are matched by token rather than by object identity, because getClassDef
                // builds a new ClassDef for every row it reads.
                if (nestedClass.Token()== unresolvedNestedDef.Token()) 
                {
                    uint parentClassRowIndex = mr.GetColumnValue();
                    parent = getClassDef(parentClassRowIndex);
                    foundParent = true;
                }
            }
            if (parent != null) 
            {
                // Recursing here builds the enclosing type's own nesting before it becomes the
                // parent.
                parent = makeNestedHierarchy(parent);
            }
            return parent;
        }
        
        internal ClassDef getClassDef(uint rowIx) 
        {
            // Reads the TypeDef row without any nesting applied, scoped to the current assembly.
            MetaDataReader md = new MetaDataReader(this, (uint)MDTable.TypeDef, rowIx);
            ClassDef cd = ClassDef.Read(md, getCurrentAssemblyRef(), rowIx);
            return cd;
        }

        internal NestedClassDef makeNestedClassDef(ClassDef nested, ClassDef parent) 
        {
            NestedClassDef ncd = nested.MakeNestedClass(parent);
            return ncd;
        }
        
        internal bool isNestedType(TypeAttr attrs) 
        {
            // Only the visibility bits are compared, so other attribute bits set alongside do not
            // change the answer; the two non-nested visibilities give false.
            uint visibility = ((uint) attrs & (uint) TypeAttr.VisibilityMask);
            bool b1 = visibility == (uint) TypeAttr.NestedPrivate;
            bool b2 = visibility == (uint) TypeAttr.NestedPublic;
            bool b3 = visibility == (uint) TypeAttr.NestedAssembly;
            bool b4 = visibility == (uint) TypeAttr.NestedFamANDAssem;
            bool b5 = visibility == (uint) TypeAttr.NestedFamORAssem;
            bool b6 = visibility == (uint) TypeAttr.NestedFamily;
            return b1 || b2 || b3 || b4 || b5 || b6;
        }

        /// <summary>These are checks to see if the indices to the tables need to be larger than normal because there are more
        /// rows in a specific table, or more bytes stored in the string, blob and guid heaps, than a small index can address.
        /// Large indices can also be forced by the host.
        /// </summary>
        #region Index Size methods
        internal bool largeStringIndices() 
        {
            // A forced setting from the host wins; otherwise indexes are large when the string
            // heap size exceeds MetaData.maxSmlIxSize, and the blob and guid checks below work the
            // same way.
            if (fMetaDataInquisitor.forceLargeIndices()) { return true; }
            uint stringHeapSize = fMetaDataInquisitor.getStringHeapSize ();
            return (stringHeapSize > MetaData.maxSmlIxSize);
        }

        internal bool largeBlobIndices() 
        {
            if (fMetaDataInquisitor.forceLargeIndices()) { return true; }
            uint blobHeapSize = fMetaDataInquisitor.getBlobHeapSize();
            return (blobHeapSize > MetaData.maxSmlIxSize); 
        }

        internal bool largeGuidIndices() 
        {
            if (fMetaDataInquisitor.forceLargeIndices()) { return true; }
            uint guidHeapSize = fMetaDataInquisitor.getGuidHeapSize();
            return (guidHeapSize > MetaData.maxSmlIxSize);
        }

        internal bool largeTableIndices(MDTable tableIx) 
        {
            if (fMetaDataInquisitor.forceLargeIndices()) { return true; }
            // Tables are judged by row count rather than byte size, against the same small-index
            // limit.
            uint rowCount = fMetaDataInquisitor.getTableRowCount((uint)tableIx);
            return (rowCount > MetaData.maxSmlIxSize);
        }

        internal bool largeCodedIndices(CIx codedIx) 
        {
            // A coded index also stores a tag, so its limit is CIxMaxMap for that coded index
            // instead of maxSmlIxSize; it is large when any one of its tables is over the limit,
            // and one big table among three is enough.
            if (fMetaDataInquisitor.forceLargeIndices()) { return true; }
            bool val = false;
            int ix = (int) codedIx;
            for (int i=0;  i < MetaData.CIxTables[ix].Length; i++) 
            {
                uint table = (uint) MetaData.CIxTables[ix][i];
                // Once val is true it stays true, but the loop still queries every table.
                val = val || (fMetaDataInquisitor.getTableRowCount(table) > MetaData.CIxMaxMap[ix]);
            }
            return val;
        }
        #endregion
        #endregion

        // ----------------------------------------------------
        // BlobReader methods
        internal override Type GetBlobType(uint blobIx) 
        {
            // Each blob-parsing override fetches the blob from the host by index and parses it
            // with a BlobReader bound to this reader, so tokens inside the blob resolve back
            // through GetMetaDataElement.
            byte[] ba = getBlob(blobIx);
            BlobReader br = new BlobReader(this, ba);
            return br.GetBlobType();
        }

        
        internal override Type GetFieldType(uint blobIx) 
        {
            byte[] ba = getBlob(blobIx);
            BlobReader br = new BlobReader (this, ba);
            return br.GetFieldType();
        }

        
        internal override MethSig ReadMethSig(Method thisMeth, uint blobIx)
        {
            byte[] ba = getBlob(blobIx);
            BlobReader br = new BlobReader(this, ba);
            // The false argument is passed straight through to BlobReader.ReadMethSig.
            return br.ReadMethSig(thisMeth, false);
        }


        internal override MethSig ReadMethSig(Method thisMeth, string name, uint blobIx)
        {
            byte[] ba = getBlob(blobIx);
            BlobReader br = new BlobReader(this, ba);
            return br.ReadMethSig(thisMeth, name);
        }

        
        internal override Type[] ReadMethSpecSig(uint blobIx) 
        {
            byte[] ba = getBlob(blobIx);
            BlobReader br = new BlobReader(this, ba);
            return br.ReadMethSpecSig();
        }

        
        internal override Local[] ReadLocalSig(uint sigIx) 
        {
            // sigIx is used here as a blob index, not as a StandAloneSig token.
            byte[] ba = getBlob(sigIx);
            BlobReader br = new BlobReader(this, ba);
            return br.ReadLocalSig();
        }


        #region GetMetaDataElement-related methods
        /// <summary>method Is used by a class that calls ILReader to find a classdef with thisname (e.g. System.Exception)</summary>
        internal ClassDef FindClassDefByName(string nameSpace, string name) 
        {
            // The host maps the name to a TypeDef token, and the TypeDef case of
            // GetMetaDataElement then reads it and applies nesting, so the result may be a
            // NestedClassDef.
            uint token = fMetaDataInquisitor.findTypeDefTokenByName(nameSpace, name);
            return (ClassDef) GetTokenElement(token);
        }        

        private Class GetParentForMethod(uint rowIx) 
        {
            uint token = getTypeTokenForMethod(rowIx);
            // A token whose row bits are all zero means the host found no owner, and null is
            // returned instead of reading row zero.
            if ((token & FileImage.ElementMask) == 0) { return null; }
            return (Class) GetTokenElement(token);
        }
        private Class GetParentForField(uint rowIx) 
        {
            uint token = getTypeTokenForField(rowIx);
            if ((token & FileImage.ElementMask) == 0) { return null; }            
            return (Class) GetTokenElement(token);
        }

        private MetaDataElement GetTokenElement(uint token) 
        {
            // Splits a metadata token into the masked table bits shifted down 24 and the element
            // bits as the row; if TableMask keeps the top byte, 0x06000002 gives table 6, row 2.
            uint tableIx = (token & FileImage.TableMask) >> 24;
            uint ix = token & FileImage.ElementMask;
            return GetMetaDataElement(tableIx, ix);
        }
        
        internal override MetaDataElement GetElement(MDTable tabIx, uint ix) 
        {
            // Row zero stands for a null reference in metadata, so it yields null without a row
            // read.
            if (ix == 0) { return null; }
            return GetMetaDataElement((uint) tabIx, ix);
        }

        internal override MetaDataElement GetCodedElement(CIx code, uint ix) 
        {
            // The low bits of a coded index pick the table from CIxTables and the remaining bits
            // are the row; with a 2-bit tag and mask 3, the value 13 gives tag 1 and row 3. A row
            // of zero after the shift returns null.
            uint mask = MetaData.CIxBitMasks[MetaData.CIxShiftMap[(int)code]];
            int tableIx = MetaData.CIxTables[(int)code][ix & mask];
            ix = ix >> (int) MetaData.CIxShiftMap[(int)code];
            if (ix == 0) { return null; }
            return GetMetaDataElement((uint)tableIx, ix);
        }
        #endregion
        
        #region public methods 
        /// <summary> Reads the metadata element at the given table and row through the host's metadata, resolving it where needed.</summary>
        internal MetaDataElement GetMetaDataElement(uint tableIx, uint rowIx) 
        {
            // The reader is created before the switch and is shared by whichever Read method the
            // matching table case calls.
            MetaDataReader md = new MetaDataReader(this, tableIx, rowIx);
            MetaDataElement elem = null;
            Class cl;
            ClassDef cld;
            // Only the cases with a Read call produce an element; the others report through
            // Assertion, and a table number outside the cases throws PEFileException.
            switch ( (MDTable) tableIx) 
            {
                case MDTable.Assembly:
                    Assertion.unimplemented("Support for the Assembly metadata table is not yet implemented");
                    break;

                case MDTable.AssemblyOS:
                case MDTable.AssemblyProcessor:
                case MDTable.AssemblyRefOS:
                case MDTable.AssemblyRefProcessor:
                    Assertion.melsabexFail("These metadata tables should never be referenced from the IL");
                    break;

                case MDTable.AssemblyRef:
                    elem = AssemblyRef.Read(md, rowIx);
                    break;
                case MDTable.ClassLayout:
                    Assertion.unimplemented("Support for the ClassLayout metadata table is not yet implemented");
                    break;

                case MDTable.Constant:
                    Assertion.unimplemented("Support for the Constant metadata table is not yet implemented");
                    break;

                case MDTable.CustomAttribute:
                    Assertion.unimplemented("Support for the CustomAttribute metadata table is not yet implemented");
                    break;

                case MDTable.DeclSecurity:
                    Assertion.unimplemented("Support for the DeclSecurity metadata table is not yet implemented");
                    break;

                case MDTable.Event:
                    Assertion.unimplemented("Support for the Event metadata table is not yet implemented");
                    break;

                case MDTable.EventMap:
                    Assertion.unimplemented("Support for the EventMap metadata table is not yet implemented");
                    break;

                case MDTable.ExportedType:
                    Assertion.unimplemented("Support for the ExportedType metadata table is not yet implemented");
                    break;

                case MDTable.Field:
                    // The owning class comes from the host and is null when the host reports no
                    // owner row.
                    cl = GetParentForField(rowIx);
                    elem = FieldDef.Read(md, rowIx, cl);
                    break;
                    
                case MDTable.FieldLayout:
                    Assertion.unimplemented("Support for the FieldLayout metadata table is not yet implemented");
                    break;

                case MDTable.FieldMarshal:
                    Assertion.unimplemented("Support for the FieldMarshal metadata table is not yet implemented");
                    break;

                case MDTable.FieldRVA:
                    Assertion.unimplemented("Support for the FieldRVA metadata table is not yet implemented");
                    break;

                case MDTable.File:
                    Assertion.unimplemented("Support for the File metadata table is not yet implemented");
                    break;

                case MDTable.GenericParam:
                    elem = GenericParam.Read(md, rowIx);
                    break;

                case MDTable.GenericParamConstraint:
                    Assertion.unimplemented("Support for the GenericParamConstraint metadata table is not yet implemented");
                    break;

                case MDTable.ImplMap:
                    Assertion.unimplemented("Support for the ImplMap metadata table is not yet implemented");
                    break;

                case MDTable.InterfaceImpl:
                    Assertion.unimplemented("Support for the InterfaceImpl metadata table is not yet implemented");
                    break;

                case MDTable.ManifestResource:
                    Assertion.unimplemented("Support for the ManifestResource metadata table is not yet implemented");
                    break;

                case MDTable.MemberRef:
                    elem = Member.ReadMember(md, rowIx);
                    break;

                case MDTable.Method:
                    Class mcl = GetParentForMethod (rowIx);
                    elem = MethodDef.Read(md, rowIx, mcl);
                    break;

                case MDTable.MethodImpl:
                    Assertion.unimplemented("Support for the MethodImpl metadata table is not yet implemented");
                    break;

                case MDTable.MethodSemantics:
                    Assertion.unimplemented("Support for the MethodSemantics metadata table is not yet implemented");
                    break;

                case MDTable.MethodSpec:
                    elem = MethodSpec.Read(md, rowIx);
                    break;

                case MDTable.Module:
                    elem = Module.Read(md, rowIx );
                    break;

                case MDTable.ModuleRef:
                    elem = ModuleRef.Read (md, rowIx);
                    break;

                case MDTable.NestedClass:
                    Assertion.unimplemented("Support for the NestedClass metadata table is not yet implemented");
                    break;

                case MDTable.Param:
                    Assertion.unimplemented("Support for the Param metadata table is not yet implemented");
                    break;

                case MDTable.Property:
                    Assertion.unimplemented("Support for the Property metadata table is not yet implemented");
                    break;

                case MDTable.PropertyMap:
                    Assertion.unimplemented("Support for the PropertyMap metadata table is not yet implemented");
                    break;

                case MDTable.StandAloneSig:
                    elem = Signature.Read(md, rowIx);
                    break;

                case MDTable.TypeDef:
                    // TypeDef rows are read plain and then wrapped for nesting, so nested types
                    // come back with their enclosing chain.
                    cld = ClassDef.Read(md, getCurrentAssemblyRef(), rowIx);
                    elem = makeNestedHierarchy(cld);
                    break;

                case MDTable.TypeRef:
                    elem = ClassRef.Read(md, rowIx);
                    break;

                case MDTable.TypeSpec:
                    elem = TypeSpec.Read(md, rowIx);
                    break;

                default :
                    throw new PEFileException("Unknown MetaData Table Type");
            } // switch TableIx

            // Elements still marked unresolved after reading are finished here: method elements
            // resolve against this reader, and the only other kinds expected to stay unresolved
            // are AssemblyRef and Module.
            if (elem.unresolved) 
            {
                if (elem is MethodMetaDataElement) 
                {
                    ((MethodMetaDataElement)elem).Resolve(this);
                } 
                else 
                {                    
                    Assertion.melsabexAssert(elem is AssemblyRef || elem is Module, "unexpected meta data type " + elem.GetType());
                }
            }
            return elem;
        }
        #endregion


        internal override void ReplaceSig(Signature sig, Type sigType) 
        {
            // Host metadata cannot be edited in place through this reader, so this override and
            // InsertInTable only report through Assertion.unimplemented.
            Assertion.unimplemented("replacing a signature is not supported");
        }

        internal override void InsertInTable(MDTable tabIx, uint ix, MetaDataElement elem) 
        {
            Assertion.unimplemented("inserting into metadata tables is not supported");
        }

        public override void ReadByteCodes(MethodDef meth, uint rva) 
        {
            // The body comes from the constructor's bytes, so this override only checks that rva
            // is zero and reads nothing; the real parse is the private overload reached through
            // ScopedReadByteCodes.
            Assertion.melsabexAssert(rva == 0, "ReadByteCodes called with a non-zero rva");
        }

        void ReadByteCodes(MethodDef meth) 
        {
            if (Diag.DiagOn) { Console.WriteLine("ILReader::ReadByteCodes called"); }

            BaseStream.Seek(0, SeekOrigin.Begin); // jump to the beginning of the method body

            // The code buffer exists before parsing starts, so exception clauses and the
            // fat-format flag can be set on it as the sections are read.
            CILInstructions code = meth.CreateCodeBuffer();

            // The low two bits of the first byte select the header format; any value other than
            // tiny or fat ends in the exception at the bottom.
            uint header = ReadByte();
            uint format = header & 0x03;
            if (Diag.DiagOn) { Console.WriteLine("code header format = " + Hex.Byte((int)header)); }
            uint codeSize = 0;

            if (format == CILInstructions.TinyFormat) 
            {
                 // In a tiny header the code size is the upper six bits, so a header byte of 26
                 // gives 26 >> 2 = 6 code bytes; there is no locals signature or section, and max
                 // stack is fixed at 8.
                 codeSize = header >> 2;
                if (Diag.DiagOn) { Console.WriteLine("Tiny Format, code size = " + codeSize); }
                meth.SetMaxStack(8);
                code.SetAndResolveInstructions(DoByteCodes (codeSize, meth));
            } 
            else if (format == CILInstructions.FatFormat) 
            {
                ReadByte(); // second header byte (remaining flags and header size)

                // InitLocals and MoreSects are tested on the first header byte only, so their
                // masks have to fit in its low eight bits.
                bool doInit = ((header & CILInstructions.InitLocals) != 0);
                bool hasMoreSects = ((header & CILInstructions.MoreSects) != 0);

                // The fat header continues with a 2-byte max stack, a 4-byte code size and the
                // 4-byte local signature token, and the code bytes follow.
                meth.SetMaxStack(ReadUInt16());
                codeSize = ReadUInt32();
                if (Diag.DiagOn) { Console.WriteLine("Fat Format, code size = " + codeSize); }

                // This is the metadata token of the method's local variable signature
                uint locVarSig = ReadUInt32(); 

                //go ahead and do the CIL instruction codes.
                CILInstruction[] inst = DoByteCodes(codeSize, meth);

                while (hasMoreSects) 
                {
                    // Sections start on a 4-byte boundary counted from the start of the stream,
                    // which is the start of the header; at position 13, three pad bytes are
                    // skipped to reach 16.
                    long posit = BaseStream.Position;
                    if (posit % 4 != 0) 
                    {
                        long toPad = (4 - posit % 4);
                        for (int pad = 0; pad < toPad; pad++) { ReadByte(); }
                    }
                    uint Kind = ReadByte();

                    // Each section's own MoreSects bit decides whether another section follows, so
                    // the loop ends after the first section that clears it.
                    hasMoreSects = ((Kind & CILInstructions.SectMoreSects) != 0);
                    bool isFat = ((Kind & CILInstructions.SectFatFormat) != 0);

                    // A single fat section is enough to make the whole code buffer write its
                    // clauses in fat form.
                    if (isFat) {code.ForceFatExceptionFormat();}
                        
                    // Any section kind without the EHTable bit aborts the read with an exception.
                    if ((Kind & CILInstructions.EHTable) == 0) 
                    {
                        throw new Exception("Section not an Exception Handler Table");
                    }
                    
                    int size;
                    if (isFat) 
                    {
                        // A fat section size is three little-endian bytes; a small one is a single
                        // byte followed by two reserved bytes.
                        size = ReadByte() + (ReadByte() << 8) + (ReadByte() << 16);
                    } 
                    else 
                    {
                        size = ReadByte();
                        ReadByte(); // reserved
                        ReadByte(); 
                    }                   

                    // The size also counts the 4-byte section header, which integer division
                    // drops: a small section with one clause has size 16 and 16 / 12 = 1, a fat
                    // one has 28 and 28 / 24 = 1.
                    int ehrecords = size;
                    if (isFat) 
                    {
                        ehrecords /= 24;
                    } 
                    else
                    {
                        ehrecords /= 12;
                    }

                    for (int rec=0; rec < ehrecords; rec++) 
                    {
                        EHClauseType extype;
                        if (isFat) 
                        {
                            // Clause flags take 4 bytes in fat form and 2 in small form, so a
                            // small clause totals 2+2+1+2+1+4 = 12 bytes and a fat one 6 × 4 = 24.
                            extype = (EHClauseType) ReadUInt32();
                        } 
                        else 
                        {
                            extype = (EHClauseType)  ReadUInt16();
                        }

                        uint tryOffset = 0;
                        uint tryLength = 0;
                        uint handlerOffset = 0;
                        uint handlerLength = 0;

                        if (isFat) 
                        {
                            tryOffset = ReadUInt32();
                            tryLength = ReadUInt32();
                            handlerOffset = ReadUInt32();
                            handlerLength = ReadUInt32();
                        } 
                        else 
                        {
                            tryOffset = (uint) ReadUInt16();
                            tryLength = (uint) ReadByte();
                            handlerOffset = (uint) ReadUInt16();
                            handlerLength = (uint) ReadByte();
                        }
                        EHClause eh = new EHClause(extype, tryOffset, tryLength, handlerOffset, handlerLength);

                        
                        // Records the last token byte read before a possible end of stream; it is
                        // not updated after the fourth byte, so a failure on that byte leaves it
                        // at 2.
                        uint lastSuccessfulByteReadIndex = kUnknownIndex;
                        byte[] hextoken = new byte[4];

                        try
                        {
                            // classToken (for Catch) or filterOffset (for Filter)
                            hextoken[0] = ReadByte();
                            lastSuccessfulByteReadIndex = 0;
                            hextoken[1] = ReadByte();
                            lastSuccessfulByteReadIndex = 1;
                            hextoken[2] = ReadByte();
                            lastSuccessfulByteReadIndex = 2;
                            hextoken[3] = ReadByte();
                            
                            // The four bytes are joined into one token; a Catch clause resolves it
                            // to a type element, and any other kind keeps the raw value as a
                            // filter offset.
                            uint token = BitConverter.ToUInt32(hextoken, 0);
                            if ((int) extype == (uint) EHClauseType.Catch) 
                            {
                                eh.ClassToken(GetTokenElement(token));
                            } 
                            else 
                            {
                                eh.FilterOffset(token);
                            }
                        }
                        catch (EndOfStreamException)
                        {
                            PERWAPILog.log("ILReader: ReadByteCodes: Trying to read last 4 bytes. Last successful byte read was at position " + lastSuccessfulByteReadIndex);
                            PERWAPILog.log("ILReader: ReadByteCodes threw an EndOfStreamException while reading method bytes for method " + meth.NameString() + ". A callback will be made to fetch the needed extra bytes from the profiler");
                            // When the body bytes end inside the token, the missing bytes come
                            // from the host: all 4 if none was read, otherwise 4 - index - 1.
                            // Index 1, for example, keeps bytes 0 and 1 and fetches 2 more into
                            // slots 2 and 3.
                            byte[] needed = new byte[4];
                            if( lastSuccessfulByteReadIndex == kUnknownIndex)
                            {
                                needed = ByteSignUtils.convertSByteToByte(getMoreMethodBytes(4));
                            }
                            else
                            {
                                byte[] fourBytes = ByteSignUtils.convertSByteToByte(getMoreMethodBytes(4-lastSuccessfulByteReadIndex-1)); 
                                for( uint i= 0; i<=lastSuccessfulByteReadIndex; i++)
                                {
                                    needed[i] = hextoken[i];
                                }
                                for (uint j=lastSuccessfulByteReadIndex+1; j<4; j++)
                                {
                                    needed[j] = fourBytes[j-lastSuccessfulByteReadIndex-1];
                                }
                            }
                            
                            // The rebuilt token is handled exactly as in the try block.
                            uint token = BitConverter.ToUInt32(needed, 0);
                            if ((int) extype == (uint) EHClauseType.Catch) 
                            {
                                eh.ClassToken(GetTokenElement(token));
                            } 
                            else 
                            {
                                eh.FilterOffset(token);
                            }
                            PERWAPILog.log("ILReader: ReadByteCodes successfully fetched the needed bytes from native profiler for method " + meth.NameString());
                        }
                        // The clause is added only after its token or offset is set, on both the
                        // normal and the fallback path.
                        code.AddEHClause(eh);
                    }
                }

                // A non-zero token names a local signature row, and resolving it against meth
                // gives the locals, which are added with the init flag; a zero token only records
                // the flag.
                if (locVarSig != 0) 
                {
                    if (Diag.DiagOn) { Console.WriteLine("locVarSig != 0"); }
                    LocalSig sigElem = (LocalSig) GetTokenElement(locVarSig);
                    sigElem.Resolve(this, meth);
                    meth.AddLocals(sigElem.GetLocals(), doInit);
                } 
                else 
                {
                    meth.SetInitLocalsFlag(doInit);
                }
                // Instructions are handed to the buffer only after clauses and locals are set, and
                // the buffer is then forced to fat form to match the fat input header.
                code.SetAndResolveInstructions(inst);
                code.ForceFatFormat();
            } 
            else 
            {
                throw new Exception("byte code format error");
            }

            // Bytes left after the last section are copied into fBuffer for getExcessBuffer, and
            // the assertion then reports that the body did not end the stream.
            if (BaseStream.Position != BaseStream.Length) 
            {
                int more = (int)(BaseStream.Length - BaseStream.Position);
                fBuffer = new byte[more];
                BaseStream.Read(fBuffer, 0, more);
                Assertion.melsabexAssert(false);
            }
        }

        
        /// <summary>
        /// Decodes len code bytes into instruction objects in stream order; pos counts every opcode
        /// and operand byte consumed, so each case must add its operand size or the loop would stop
        /// early or run into the sections.
        /// </summary>
        private CILInstruction[] DoByteCodes (uint len, MethodDef thisMeth) 
        {
            uint pos = 0;
            ArrayList code = new ArrayList();
            while (pos < len) 
            {
                uint op = ReadByte();
                pos++;
                IType tp = IType.op;

                // A two-byte opcode is formed as the first byte shifted left 8 plus the second
                // byte, and its type is looked up in longInstrMap by the second byte alone.
                if (op == (uint) SpecialOp.prefix7) 
                {
                    uint op2 = ReadByte();
                    pos++;
                    op = (op << 8) + op2;
                    tp = FileImage.longInstrMap[op2];
                } 
                else 
                {
                    tp =  FileImage.instrMap[op];
                }
                if (Diag.DiagOn) { Console.WriteLine("Got instruction type " + tp); }
                CILInstruction i = null;
                // Is instruction a special with extended operands?
                if (tp == IType.specialOp) 
                {
                    // Four operand bytes are counted up front for every special op; the 8-byte
                    // loads add 4 more, and switch adds 4 per target on top of its 4-byte count.
                    pos += 4; 
                    if (Diag.DiagOn) { Console.WriteLine("Got instruction " + Hex.Byte((int)op)); } 
                    switch (op) 
                    {
                        case (uint) SpecialOp.ldc_i8:
                            i = new LongInstr((SpecialOp)op, ReadInt64());
                            pos += 4;
                            break;

                        case (uint) SpecialOp.ldc_r4:
                            i = new FloatInstr((SpecialOp)op, ReadSingle());
                            break;

                        case (uint) SpecialOp.ldc_r8:
                            i = new DoubleInstr((SpecialOp)op, ReadDouble());
                            pos += 4;
                            break;

                        case (uint) SpecialOp.calli:
                            // The operand token must resolve to a CalliSig, or the cast throws
                            // InvalidCastException.
                            i = new SigInstr((SpecialOp)op, (CalliSig) GetTokenElement(ReadUInt32()));
                            break;

                        case (uint) SpecialOp.switchop:
                            // A switch has a 4-byte target count followed by that many 4-byte
                            // offsets, so 3 targets use 4 + 12 = 16 operand bytes.
                            uint numTargs = ReadUInt32();
                            int[] targs = new int[numTargs];
                            for (uint r=0; r<numTargs; r++) 
                            {
                                targs[r] = ReadInt32();
                            }
                            pos += 4 * numTargs;
                            i = new SwitchInstr(targs);
                            break;

                        case (uint) SpecialOp.ldstr: 
                            uint strix = ReadUInt32();
                            // remove string token type bits (0x70)
                            strix &= FileImage.ElementMask;

                            // StringInstr keeps both the decoded text and the heap offset it came
                            // from.
                            i = new StringInstr((SpecialOp)op, getUserString(strix), strix);
                            break;
                            
                        case (uint) SpecialOp.ClassData1:
                            // The resolved element decides the instruction class: a Method or a
                            // Field gets a method or field instruction, and anything else is
                            // treated as a Type.
                            MetaDataElement metaDataElem = GetTokenElement(ReadUInt32());
                            if (metaDataElem is Method) 
                            {
                                i = new MethInstr((MethodOp)op, (Method) metaDataElem);
                            } 
                            else if (metaDataElem is Field) 
                            {
                                i = new FieldInstr((FieldOp)op, (Field) metaDataElem);
                            } 
                            else 
                            {
                                i = new TypeInstr ((TypeOp)op, (Type) metaDataElem );
                            }
                            break;
                    }
                } // specialOp
                else if (tp == IType.branchOp) 
                {
                    if (Diag.DiagOn) { Console.WriteLine("Got instruction " + Hex.Byte((int)op)); }
                
                    // Short branch forms, numbered below brFalseLong, and leave.s take a 1-byte
                    // signed offset; the long forms take 4 bytes.
                    if (op < (uint) SpecialOp.brFalseLong || op == 0xDE) // 0xDE is leave.s
                    {
                        i = new BranchInstr(op, ReadSByte());
                        pos += 1;
                    } 
                    else 
                    {
                        i = new BranchInstr(op, ReadInt32());
                        pos += 4;
                    }
                } 
                else 
                {
                    if (Diag.DiagOn) { Console.Write(Hex.Byte((int)op)); }
                    switch (tp) 
                    {
                        case IType.op:
                            if (Diag.DiagOn) { Console.WriteLine("Got instruction " + (Op) op); }
                            i = new Instr((Op)op);
                            break;

                        case IType.methOp :
                            if (Diag.DiagOn) { Console.WriteLine("Got instruction " + (MethodOp) op); }
                            i = new MethInstr ( (MethodOp)op, (Method) GetTokenElement(ReadUInt32()) );
                            pos += 4;
                            break;

                        case IType.typeOp :
                            if (Diag.DiagOn) { Console.WriteLine("Got instruction " + (TypeOp) op); }
                            uint typeToken = ReadUInt32();
                            Type t = (Type) GetTokenElement(typeToken);
                            // A generic parameter type spec is replaced by the matching
                            // GenericParam of thisMeth, so the instruction refers to the method's
                            // own parameter.
                            if (t is GenericParTypeSpec) 
                            {
                                t = ((GenericParTypeSpec)t).GetGenericParam(thisMeth);
                            }
                            i = new TypeInstr((TypeOp)op, t);
                            pos += 4;
                            break;
                                
                        case IType.fieldOp :
                            if (Diag.DiagOn) { Console.WriteLine("Got instruction " + (FieldOp) op); }
                            i = new FieldInstr ( (FieldOp)op, (Field) GetTokenElement(ReadUInt32()) );
                            pos += 4;
                            break;    

                        // Operand width follows the type: int8 and uint8 read 1 byte, uint16 reads
                        // 2 and int32 reads 4, each matched by its pos increment.
                        case IType.int8Op :
                            i = new IntInstr ((IntOp)op, ReadSByte());
                            pos += 1;
                            break;
                                                    
                        case IType.uint8Op :
                            i = new UIntInstr ((IntOp)op, ReadByte());
                            pos += 1;
                            break;
                            
                        case IType.uint16Op :
                            i = new UIntInstr ((IntOp)op, ReadUInt16());
                            pos += 2;
                            break;     

                        case IType.int32Op :
                            i = new IntInstr ((IntOp)op, ReadInt32());
                            pos += 4;
                            break;
                    }  // switch tp
                }
                if (i != null) 
                {
                    // Each instruction resolves its own operand right after it is decoded.
                    i.Resolve();
                }
                code.Add ( i );
            } // while

            // The ArrayList is copied into a typed array in the same order, so index x holds the
            // x-th decoded instruction.
            CILInstruction [] inst = new CILInstruction[code.Count];
            for (int x=0;x < inst.Length; x++) 
            {
                inst[x] = (CILInstruction) code[x];
            }
            return inst;
        }
    }
}

/*
 * Declares managed COM interop bindings for the COM+ administration catalog: two creatable coclass
 * wrappers, a dual dispatch interface for catalog-wide operations, and enumerations naming the
 * integer codes the catalog uses. None of the methods has a managed body. Each is extern with
 * InternalCall, so the runtime forwards the call to the underlying COM object and converts
 * arguments as the MarshalAs attributes say: strings as BSTR, object[] as a SAFEARRAY of VARIANT,
 * and object returns as late-bound IDispatch references. The catalog interface returns collections
 * as plain objects. The collection class shown here gives the populate, edit and commit calls for
 * such a collection. The enums hold no state and perform no checks.
 */
namespace COMAdmin {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    using Microsoft.Win32;
    using System.Collections;
    
    
    /// <summary>
    /// TypeLibType 2 is the FCanCreate flag and ClassInterface 0 is ClassInterfaceType.None, so no
    /// extra class interface is generated. With ComImport, constructing this class with new asks
    /// COM to create the object registered under the Guid. Every member then calls into that native
    /// object.
    /// </summary>
    [TypeLibType(((short)(2)))]
    [ClassInterface(((short)(0)))]
    [Guid("F618C516-DFB8-11D1-A2CF-00805FC79235")]
    [ComImport()]
    public class COMAdminCatalogCollectionClass : ICatalogCollection, COMAdminCatalogCollection, System.Collections.IEnumerable {
        
        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM, so foreach over this class reaches the COM
        /// enumerator. The custom marshaler wraps the returned IEnumVARIANT as a managed
        /// IEnumerator. TypeLibFunc 1 marks the member restricted, which hides it from scripting
        /// type browsers.
        /// </summary>
        [TypeLibFunc(((short)(1)))]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Custom" +
            "Marshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern System.Collections.IEnumerator GetEnumerator();
        
        /// <summary>
        /// The index is passed by value as a 32-bit int. Any range check is done by the COM object,
        /// and a failure comes back as a COMException, not a managed argument exception.
        /// </summary>
        [DispId(1610743811)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Remove([In()] int lIndex);
        
        /// <summary>
        /// The new item comes back only as an IDispatch reference, so its properties are reached
        /// late-bound. In the COM+ catalog, additions stay pending until SaveChanges is called on
        /// the same collection.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(1610743812)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object Add();
        
        /// <summary>
        /// Fills the collection from the catalog. Reading or enumerating before this call sees no
        /// items loaded from the store.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Populate();
        
        /// <summary>
        /// Commits pending Add and Remove edits to the catalog. The int result is the count of
        /// changed objects reported by COM.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int SaveChanges();
        
        /// <summary>
        /// The key is marshalled as a VARIANT (UnmanagedType.Struct on an object), so a string or
        /// other automation-compatible value can serve as the parent object's key. The returned
        /// related collection is late-bound and still needs its own Populate.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object GetCollection([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCollName, [In()] [MarshalAs(UnmanagedType.Struct)] object varObjectKey);
        
        /// <summary>
        /// Returns a helper object as IDispatch. Its members are not described by any type declared
        /// here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern object GetUtilInterface();
        
        /// <summary>
        /// Each key array element is sent as one VARIANT in a SAFEARRAY. Only the items whose keys
        /// match are loaded, instead of the whole collection.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void PopulateByKey([In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] object[] psaKeys);
        
        /// <summary>
        /// The query type is an unchecked int handed straight to COM. An unsupported value surfaces
        /// as a COMException from the native side.
        /// </summary>
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void PopulateByQuery([In()] [MarshalAs(UnmanagedType.BStr)] string bstrQueryString, [In()] int lQueryType);
    }
    
    /// <summary>
    /// Same creation rules as the collection class: ComImport with ClassInterfaceType.None, created
    /// through its Guid. Only the two property-access checks are declared on the class itself.
    /// </summary>
    [TypeLibType(((short)(2)))]
    [ClassInterface(((short)(0)))]
    [Guid("F618C515-DFB8-11D1-A2CF-00805FC79235")]
    [ComImport()]
    public class COMAdminCatalogObjectClass : ICatalogObject, COMAdminCatalogObject {
        
        /// <summary>
        /// Lets a caller test a property before setting it. Writing a read-only property fails
        /// inside COM on save, not in managed code.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsPropertyReadOnly([In()] [MarshalAs(UnmanagedType.BStr)] string bstrPropName);
        
        /// <summary>
        /// A true result means the property can be set but not read back. Reading it late-bound
        /// would then raise a COMException instead of returning a value.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool IsPropertyWriteOnly([In()] [MarshalAs(UnmanagedType.BStr)] string bstrPropName);
    }
    
    /// <summary>
    /// The values are distinct powers of two (1 through 32), so they can be ORed together. For
    /// example, type info found (1) plus interfaces found (8) gives 9. There is no [Flags]
    /// attribute, so ToString prints a combined value like 9 as a number, not as names.
    /// </summary>
    public enum COMAdminComponentFlags {
        
        COMAdminCompFlagTypeInfoFound = 1,
        
        COMAdminCompFlagCOMPlusPropertiesFound = 2,
        
        COMAdminCompFlagProxyFound = 4,
        
        COMAdminCompFlagInterfacesFound = 8,
        
        COMAdminCompFlagAlreadyInstalled = 16,
        
        COMAdminCompFlagNotInApplication = 32,
    }
    
    /// <summary>
    /// Explicit values 1 and 2 leave 0 unnamed. A default-initialised field of this type therefore
    /// matches neither bitness.
    /// </summary>
    public enum COMAdminComponentType {
        
        COMAdmin32BitComponent = 1,
        
        COMAdmin64BitComponent = 2,
    }
    
    /// <summary>
    /// The values are failure HRESULTs held as signed ints, which is why all of them are negative.
    /// They can be compared directly with COMException.HResult. They are not sequential: gaps
    /// appear (for example between -2146368505 and -2146368508), and the later groups near
    /// -2146367480 and -2146367998 fall outside the main run.
    /// </summary>
    public enum COMAdminErrorCodes {
        
        COMAdminErrObjectErrors = -2146368511,
        
        COMAdminErrObjectInvalid = -2146368510,
        
        COMAdminErrKeyMissing = -2146368509,
        
        COMAdminErrAlreadyInstalled = -2146368508,
        
        COMAdminErrAppFileWriteFail = -2146368505,
        
        COMAdminErrAppFileReadFail = -2146368504,
        
        COMAdminErrAppFileVersion = -2146368503,
        
        COMAdminErrBadPath = -2146368502,
        
        COMAdminErrApplicationExists = -2146368501,
        
        COMAdminErrRoleExists = -2146368500,
        
        COMAdminErrCantCopyFile = -2146368499,
        
        COMAdminErrNoUser = -2146368497,
        
        COMAdminErrInvalidUserids = -2146368496,
        
        COMAdminErrNoRegistryCLSID = -2146368495,
        
        COMAdminErrBadRegistryProgID = -2146368494,
        
        COMAdminErrAuthenticationLevel = -2146368493,
        
        COMAdminErrUserPasswdNotValid = -2146368492,
        
        COMAdminErrCLSIDOrIIDMismatch = -2146368488,
        
        COMAdminErrRemoteInterface = -2146368487,
        
        COMAdminErrDllRegisterServer = -2146368486,
        
        COMAdminErrNoServerShare = -2146368485,
        
        COMAdminErrDllLoadFailed = -2146368483,
        
        COMAdminErrBadRegistryLibID = -2146368482,
        
        COMAdminErrAppDirNotFound = -2146368481,
        
        COMAdminErrRegistrarFailed = -2146368477,
        
        COMAdminErrCompFileDoesNotExist = -2146368476,
        
        COMAdminErrCompFileLoadDLLFail = -2146368475,
        
        COMAdminErrCompFileGetClassObj = -2146368474,
        
        COMAdminErrCompFileClassNotAvail = -2146368473,
        
        COMAdminErrCompFileBadTLB = -2146368472,
        
        COMAdminErrCompFileNotInstallable = -2146368471,
        
        COMAdminErrNotChangeable = -2146368470,
        
        COMAdminErrNotDeletable = -2146368469,
        
        COMAdminErrSession = -2146368468,
        
        COMAdminErrCompMoveLocked = -2146368467,
        
        COMAdminErrCompMoveBadDest = -2146368466,
        
        COMAdminErrRegisterTLB = -2146368464,
        
        COMAdminErrSystemApp = -2146368461,
        
        COMAdminErrCompFileNoRegistrar = -2146368460,
        
        COMAdminErrCoReqCompInstalled = -2146368459,
        
        COMAdminErrServiceNotInstalled = -2146368458,
        
        COMAdminErrPropertySaveFailed = -2146368457,
        
        COMAdminErrObjectExists = -2146368456,
        
        COMAdminErrComponentExists = -2146368455,
        
        COMAdminErrRegFileCorrupt = -2146368453,
        
        COMAdminErrPropertyOverflow = -2146368452,
        
        COMAdminErrNotInRegistry = -2146368450,
        
        COMAdminErrObjectNotPoolable = -2146368449,
        
        COMAdminErrApplidMatchesClsid = -2146368442,
        
        COMAdminErrRoleDoesNotExist = -2146368441,
        
        COMAdminErrStartAppNeedsComponents = -2146368440,
        
        COMAdminErrRequiresDifferentPlatform = -2146368439,
        
        /// <summary>
        /// This value and the ones near -2146367480 sit apart from the surrounding members, so
        /// range checks over this enum cannot assume contiguous or sorted values.
        /// </summary>
        COMAdminErrQueuingServiceNotAvailable = -2146367998,
        
        COMAdminErrObjectParentMissing = -2146367480,
        
        COMAdminErrObjectDoesNotExist = -2146367479,
        
        COMAdminErrCanNotExportAppProxy = -2146368438,
        
        COMAdminErrCanNotStartApp = -2146368437,
        
        COMAdminErrCanNotExportSystemApp = -2146368436,
        
        COMAdminErrCanNotSubscribeToComponent = -2146368435,
        
        COMAdminErrAppNotRunning = -2146367478,
        
        COMAdminErrEventClassCannotBeSubscriber = -2146368434,
        
        COMAdminErrLibAppProxyIncompatible = -2146368433,
        
        COMAdminErrBasePartitionOnly = -2146368432,
        
        COMAdminErrDuplicatePartitionName = -2146368425,
        
        COMAdminErrPartitionInUse = -2146368423,
        
        COMAdminErrImportedComponentsNotAllowed = -2146368421,
        
        COMAdminErrRegdbNotInitialized = -2146368398,
        
        COMAdminErrRegdbNotOpen = -2146368397,
        
        COMAdminErrRegdbSystemErr = -2146368396,
        
        COMAdminErrRegdbAlreadyRunning = -2146368395,
        
        COMAdminErrMigVersionNotSupported = -2146368384,
        
        COMAdminErrMigSchemaNotFound = -2146368383,
        
        COMAdminErrCatBitnessMismatch = -2146368382,
        
        COMAdminErrCatUnacceptableBitness = -2146368381,
        
        COMAdminErrCatWrongAppBitnessBitness = -2146368380,
        
        COMAdminErrCatPauseResumeNotSupported = -2146368379,
        
        COMAdminErrCatServerFault = -2146368378,
        
        COMAdminErrCantRecycleLibraryApps = -2146367473,
        
        COMAdminErrCantRecycleServiceApps = -2146367471,
        
        COMAdminErrProcessAlreadyRecycled = -2146367470,
        
        COMAdminErrPausedProcessMayNotBeRecycled = -2146367469,
        
        COMAdminErrInvalidPartition = -2146367477,
        
        COMAdminErrPartitionMsiOnly = -2146367463,
        
        COMAdminErrStartAppDisabled = -2146368431,
        
        COMAdminErrCompMoveSource = -2146367460,
        
        COMAdminErrCompMoveDest = -2146367459,
        
        COMAdminErrCompMovePrivate = -2146367458,
        
        COMAdminErrCannotCopyEventClass = -2146367456,
    }
    
    /// <summary>
    /// Powers of two from 1 up to 262144 (bit 18). A single returned int can report several
    /// conditions at once, such as ContainsComp (8) together with ContainsTLB (16) giving 24. Test
    /// members with a bitwise AND, not equality.
    /// </summary>
    public enum COMAdminFileFlags {
        
        COMAdminFileFlagLoadable = 1,
        
        COMAdminFileFlagCOM = 2,
        
        COMAdminFileFlagContainsPS = 4,
        
        COMAdminFileFlagContainsComp = 8,
        
        COMAdminFileFlagContainsTLB = 16,
        
        COMAdminFileFlagSelfReg = 32,
        
        COMAdminFileFlagSelfUnReg = 64,
        
        COMAdminFileFlagUnloadableDLL = 128,
        
        COMAdminFileFlagDoesNotExist = 256,
        
        COMAdminFileFlagAlreadyInstalled = 512,
        
        COMAdminFileFlagBadTLB = 1024,
        
        COMAdminFileFlagGetClassObjFailed = 2048,
        
        COMAdminFileFlagClassNotAvailable = 4096,
        
        COMAdminFileFlagRegistrar = 8192,
        
        COMAdminFileFlagNoRegistrar = 16384,
        
        COMAdminFileFlagDLLRegsvrFailed = 32768,
        
        COMAdminFileFlagRegTLBFailed = 65536,
        
        COMAdminFileFlagRegistrarFailed = 131072,
        
        /// <summary>
        /// The highest bit here flags a general error. Values that contain it still keep their
        /// other bits, so an error result can also say what the file contained.
        /// </summary>
        COMAdminFileFlagError = 262144,
    }
    
    /// <summary>
    /// The numbering starts at 1, so 0 has no name and a default value matches none of the four
    /// levels.
    /// </summary>
    public enum COMAdminImpersonationLevelOptions {
        
        COMAdminImpersonationAnonymous = 1,
        
        COMAdminImpersonationIdentify = 2,
        
        COMAdminImpersonationImpersonate = 3,
        
        COMAdminImpersonationDelegate = 4,
    }
    
    /// <summary>
    /// Only the first member is set explicitly. The rest count up implicitly: ByCatalog is 1 and
    /// ByRegistryClsid is 5.
    /// </summary>
    public enum COMAdminInUse {
        
        COMAdminNotInUse = 0,
        
        COMAdminInUseByCatalog,
        
        COMAdminInUseByRegistryUnknown,
        
        COMAdminInUseByRegistryProxyStub,
        
        COMAdminInUseByRegistryTypeLib,
        
        COMAdminInUseByRegistryClsid,
    }
    
    /// <summary>
    /// The first seven members take implicit values 0 to 6. Then WindowsXPPersonal is set to 11, so
    /// 7 through 10 have no name, and the members after it continue at 12. For example,
    /// WindowsXPProfessional is 12 and LonghornWebServer is 22.
    /// </summary>
    public enum COMAdminOS {
        
        COMAdminOSNotInitialized,
        
        COMAdminOSWindows3_1,
        
        COMAdminOSWindows9x,
        
        COMAdminOSWindows2000,
        
        COMAdminOSWindows2000AdvancedServer,
        
        COMAdminOSWindows2000Unknown,
        
        COMAdminOSUnknown,
        
        /// <summary>
        /// Values after this member are implicit and continue from 11. Inserting a member between
        /// them would shift every later number.
        /// </summary>
        COMAdminOSWindowsXPPersonal = 11,
        
        COMAdminOSWindowsXPProfessional,
        
        COMAdminOSWindowsNETStandardServer,
        
        COMAdminOSWindowsNETEnterpriseServer,
        
        COMAdminOSWindowsNETDatacenterServer,
        
        COMAdminOSWindowsNETWebServer,
        
        COMAdminOSWindowsLonghornPersonal,
        
        COMAdminOSWindowsLonghornProfessional,
        
        COMAdminOSWindowsLonghornStandardServer,
        
        COMAdminOSWindowsLonghornEnterpriseServer,
        
        COMAdminOSWindowsLonghornDatacenterServer,
        
        COMAdminOSWindowsLonghornWebServer,
    }
    
    /// <summary>
    /// Implicit values 0 to 2, so the default 0 is SecureApps, not Off.
    /// </summary>
    public enum COMAdminQCMessageAuthenticateOptions {
        
        COMAdminQCMessageAuthenticateSecureApps,
        
        COMAdminQCMessageAuthenticateOff,
        
        COMAdminQCMessageAuthenticateOn,
    }
    
    /// <summary>
    /// A single member at 1, with no name for 0.
    /// </summary>
    public enum COMAdminServiceOptions {
        
        COMAdminServiceLoadBalanceRouter = 1,
    }
    
    /// <summary>
    /// Implicit values 0 to 7. A default-initialised value reads as Stopped, and UnknownState is 7.
    /// </summary>
    public enum COMAdminServiceStatusOptions {
        
        COMAdminServiceStopped,
        
        COMAdminServiceStartPending,
        
        COMAdminServiceStopPending,
        
        COMAdminServiceRunning,
        
        COMAdminServiceContinuePending,
        
        COMAdminServicePausePending,
        
        COMAdminServicePaused,
        
        COMAdminServiceUnknownState,
    }
    
    /// <summary>
    /// Implicit values 0 to 4, with Ignored as the default 0. The numbering runs parallel to the
    /// transaction options below, so Required is 3 in both.
    /// </summary>
    public enum COMAdminSynchronizationOptions {
        
        COMAdminSynchronizationIgnored,
        
        COMAdminSynchronizationNone,
        
        COMAdminSynchronizationSupported,
        
        COMAdminSynchronizationRequired,
        
        COMAdminSynchronizationRequiresNew,
    }
    
    /// <summary>
    /// Implicit values 0 to 5. Apartment is the default 0, while NotSpecified is 5, so an
    /// uninitialised value does not mean "not specified".
    /// </summary>
    public enum COMAdminThreadingModels {
        
        COMAdminThreadingModelApartment,
        
        COMAdminThreadingModelFree,
        
        COMAdminThreadingModelMain,
        
        COMAdminThreadingModelBoth,
        
        COMAdminThreadingModelNeutral,
        
        COMAdminThreadingModelNotSpecified,
    }
    
    /// <summary>
    /// Implicit values 0 to 4. These mirror the synchronization options member for member.
    /// </summary>
    public enum COMAdminTransactionOptions {
        
        COMAdminTransactionIgnored,
        
        COMAdminTransactionNone,
        
        COMAdminTransactionSupported,
        
        COMAdminTransactionRequired,
        
        COMAdminTransactionRequiresNew,
    }
    
    /// <summary>
    /// Implicit values 0 to 4, ordered from Any (0) to Serializable (4).
    /// </summary>
    public enum COMAdminTxIsolationLevelOptions {
        
        COMAdminTxIsolationLevelAny,
        
        COMAdminTxIsolationLevelReadUnCommitted,
        
        COMAdminTxIsolationLevelReadCommitted,
        
        COMAdminTxIsolationLevelRepeatableRead,
        
        COMAdminTxIsolationLevelSerializable,
    }
    
    /// <summary>
    /// TypeLibType 4160 is FDispatchable (4096) plus FDual (64), so calls go through the vtable in
    /// DispId order. The methods must stay in this declared order. Reordering them would call the
    /// wrong native slot.
    /// </summary>
    [TypeLibType(((short)(4160)))]
    [Guid("DD662187-DFC2-11D1-A2CF-00805FC79235")]
    [ComImport()]
    public interface ICOMAdminCatalog {
        
        /// <summary>
        /// The collection name is passed as a BSTR, and the result is a late-bound object. Cast it
        /// to the collection class or interface before calling Populate.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object GetCollection([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCollName);
        
        /// <summary>
        /// Retargets the catalog at the named server and returns that server's root collection as
        /// IDispatch. Calls made afterwards go to the connected server.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object Connect([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCatalogServerName);
        
        /// <summary>
        /// The query array is passed by ref as a SAFEARRAY of VARIANT, so the native side may
        /// replace it. Callers should not rely on the array they passed being unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object GetCollectionByQuery([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCollName, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref object[] ppsaVarQuery);
        
        /// <summary>
        /// The first argument accepts either an application ID or a name, and the second a CLSID or
        /// ProgID, all as BSTR. The catalog decides which form was given.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ImportComponent([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrCLSIDOrProgID);
        
        /// <summary>
        /// Takes the component DLL, type library and proxy/stub DLL paths as separate BSTRs. Any of
        /// them may be a path the COM side resolves.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void InstallComponent([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrDLL, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrTLB, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrPSDLL);
        
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ShutdownApplication([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName);
        
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ExportApplication([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplicationFile, [In()] int lOptions);
        
        /// <summary>
        /// Only the file path is required. The Optional attributes let COM-aware callers omit the
        /// rest, but a C# caller must still pass every argument, typically null or 0.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void InstallApplication([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplicationFile, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string bstrDestinationDirectory, [In()] [Optional()] int lOptions, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string bstrUserId, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string bstrPassword, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string bstrRSN);
        
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StopRouter();
        
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RefreshRouter();
        
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StartRouter();
        
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reserved1();
        
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reserved2();
        
        /// <summary>
        /// The file-name and CLSID arrays are both passed by ref as SAFEARRAYs of VARIANT and are
        /// matched by the native side. Mismatched array contents are reported through COMException.
        /// </summary>
        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void InstallMultipleComponents([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref object[] ppsaVarFileNames, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref object[] ppsaVarCLSIDs);
        
        /// <summary>
        /// The caller supplies file names. Four out arrays come back, filled by COM: CLSIDs, class
        /// names, file flags and component flags. The flag arrays hold ints that can be read with
        /// COMAdminFileFlags and COMAdminComponentFlags.
        /// </summary>
        [DispId(17)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetMultipleComponentsInfo([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref object[] ppsaVarFileNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarCLSIDs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarClassNames, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarFileFlags, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarComponentFlags);
        
        [DispId(18)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RefreshComponents();
        
        /// <summary>
        /// Both backup and restore take a file path as a BSTR. The path is interpreted on the
        /// machine where the catalog runs.
        /// </summary>
        [DispId(19)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void BackupREGDB([In()] [MarshalAs(UnmanagedType.BStr)] string bstrBackupFilePath);
        
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void RestoreREGDB([In()] [MarshalAs(UnmanagedType.BStr)] string bstrBackupFilePath);
        
        /// <summary>
        /// Reads an application file without installing it. The name, description, two booleans and
        /// a file-name SAFEARRAY all come back through out parameters, so the caller needs a
        /// variable for each.
        /// </summary>
        [DispId(21)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void QueryApplicationFile([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplicationFile, [MarshalAs(UnmanagedType.BStr)] out string pbstrApplicationName, [MarshalAs(UnmanagedType.BStr)] out string pbstrApplicationDescription, out bool pbHasUsers, out bool pbIsProxy, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarFileNames);
        
        [DispId(22)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void StartApplication([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName);
        
        /// <summary>
        /// Takes and returns raw ints. The result can be compared with
        /// COMAdminServiceStatusOptions, for example 3 for Running.
        /// </summary>
        [DispId(23)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        int ServiceCheck([In()] int lService);
        
        /// <summary>
        /// Mirrors InstallMultipleComponents with the same pair of ref SAFEARRAY arguments, but
        /// registers event classes.
        /// </summary>
        [DispId(24)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void InstallMultipleEventClasses([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref object[] ppsaVarFileNames, [In()] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] ref object[] ppsaVarCLSIDs);
        
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void InstallEventClass([In()] [MarshalAs(UnmanagedType.BStr)] string bstrApplIDOrName, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrDLL, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrTLB, [In()] [MarshalAs(UnmanagedType.BStr)] string bstrPSDLL);
        
        /// <summary>
        /// Returns three parallel out arrays of CLSIDs, ProgIDs and descriptions for the event
        /// classes that implement the IID given as a BSTR string.
        /// </summary>
        [DispId(26)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetEventClassesForIID([In()] [MarshalAs(UnmanagedType.BStr)] string bstrIID, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarCLSIDs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarProgIDs, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=System.Runtime.InteropServices.VarEnum.VT_VARIANT)] out object[] ppsaVarDescriptions);
    }
}

/*
 * Keeps a registry of assembly, class, method and field references for building instrumentation
 * code, creating each reference the first time it is asked for and handing back the same object
 * afterwards. The constructor registers the core library and the agent assembly, whose version and
 * public key token come from the loaded agent, or else from the executing assembly, and can then
 * be overridden by environment variables. Name-based requests go from the getXRefFromName methods
 * through faultInX, which turn signatures into ClassRefs and resolve the owning assembly before
 * finding or adding the member. fLock guards the shared assembly list, and getAmmunition wraps
 * this object in one lazily created Ammunition.
 */
using System;
using System.Reflection;
using System.Collections;
using com.melsabex.diagnos.cmp.batch; using com.melsabex.util.classfile; using com.melsabex.util.feedback; using com.melsabex.util.text; using com.melsabex.diagnos.cmp.directives; using com.melsabex.diagnos.personality.dotnet.common; using com.melsabex.util.classfile.dotnet; using com.melsabex.diagnos.personality.dotnet.perwapi.lib; using com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util; using com.melsabex.diagnos.personality.dotnet.perwapi.mutate; using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.dotnetglue;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.personality.dotnet.perwapi {
/* This version of Ammunition gets faulted in on each batch compilation, in
 * a sense, so it must track all references. Serialization/Deserialization
 * isn't possible from the .Net runtime because we override so many Type
 * operations.
 */
public sealed class EveryTimeAmmunition : IAmmunition {
	private readonly IModuleFeedbackChannel fFeedback;
	private readonly DGCompilerSettings fSettings;
	/// <summary>
	/// Holds every AssemblyRef created here and is searched linearly by name; it is only touched
	/// while fLock is held.
	/// </summary>
	private readonly IList fAssemblies;
	/// <summary>
	/// Guards fAssemblies and the class, method and field lookups. C# locks are reentrant, so
	/// faultInAssembly can call getAssembly while it already holds this lock.
	/// </summary>
	private readonly Object fLock;
	
	private readonly AssemblyRef fSystemAssembly;
	private readonly ClassRef fSystemObjectClass;
	private readonly ClassRef fSystemExceptionClass;
	private readonly ClassRef fSystemVoidClass;
	private readonly AssemblyRef fAgentAssembly;
	private readonly MethodRef fInstrumentationMarkerAttributeMethod;
	private readonly IClassName fInstrumentationMarkerClassName;
	
	/// <summary>
	/// Null until the first getAmmunition call, then reused for every later call.
	/// </summary>
	Ammunition fFaultedInAmmunition = null;
	
	public EveryTimeAmmunition( IModuleFeedbackChannel feedback, IStringLocalizer localizer, DGCompilerSettings settings,
			String configuredAgentAssemblyNameString, 
			System.Reflection.AssemblyName loadedAgentAssemblyName ) {
		fLock = new Object();
		fFeedback = feedback;
		fSettings = settings;
		fAssemblies = new ArrayList();
		
		fSystemAssembly = MSCorLib.mscorlib;
		// Registering the core library first lets faultInAssembly find and reuse it instead of
		// adding a second AssemblyRef with the same name.
		putAssembly( fSystemAssembly );
		ClassRef systemVoidClass = fSystemAssembly.GetClass( "System", "Void" );
		ClassRef systemObjectClass = fSystemAssembly.GetClass( "System", "Object" );
		ClassRef systemExceptionClass = fSystemAssembly.GetClass( "System", "Exception" );
		fSystemObjectClass = systemObjectClass;
		fSystemExceptionClass = systemExceptionClass;
		fSystemVoidClass = systemVoidClass;
		
		// fAssemblies and fFeedback must already be set here, because the agent assembly is
		// registered through faultInAssembly and load failures are traced.
		fAgentAssembly = defineAgentAssembly( configuredAgentAssemblyNameString, loadedAgentAssemblyName );
		
		ClassRef markerClass = new ClassRef( fAgentAssembly, 
			"com.melsabex.introscope.agent.runtime.dotnet", "MelsabexAttribute" );
		Assertion.melsabexAssert( markerClass != null );
		// The marker class is created directly and added to the agent assembly so the constructor
		// reference below can be attached to it.
		fAgentAssembly.AddClass( markerClass );
		
		// The marker attribute's constructor is declared as returning void, taking no parameters
		// and using the instance calling convention.
		fInstrumentationMarkerAttributeMethod = markerClass.AddMethod( 
			KDotNetPersonalityConstants.kInstanceConstructorMethodNameString, systemVoidClass, new ClassRef[0] );
		Assertion.melsabexAssert( fInstrumentationMarkerAttributeMethod != null );
		fInstrumentationMarkerAttributeMethod.AddCallConv( CallConv.Instance );
			
		// The marker class name is rebuilt from the agent assembly's final simple name, so it
		// follows whichever source defineAgentAssembly settled on.
		IContainerName markerContainerName = com.melsabex.util.classfile.dotnet.AssemblyName.getAssemblyNameFromSimpleName( fAgentAssembly.Name() );
		fInstrumentationMarkerClassName = ClassName.getStandardClassName( markerContainerName, 
			"com.melsabex.introscope.agent.runtime.dotnet", "MelsabexAttribute" );
			
	}
	
	public Ammunition getAmmunition() {
		if ( fFaultedInAmmunition == null ) {
			fFaultedInAmmunition = new Ammunition( this );
		}
		return fFaultedInAmmunition;
	}
		
	public IClassName getProbeBuilderEntryPointImplementor() {
		return fSettings.getInstrumentationTraceClass();
	}
	
	public IClassName getInstrumentationMarkerClassName() {
		return fInstrumentationMarkerClassName;
	}
	
	public MethodRef getInstrumentationMarkerAttributeMethod() {
		return fInstrumentationMarkerAttributeMethod;
	}
	
	public AssemblyRef getAgentAssemblyRef() {
		return fAgentAssembly;
	}

	public ClassRef getRawExceptionClass() {
		return fSystemExceptionClass;
	}

	public AssemblyRef getSystemAssemblyRef() {
		return fSystemAssembly;
	}
	
	public ClassRef getSystemExceptionClass() {
		return new ClassRef( fSystemAssembly, "System", "Exception" );
	}
	
	public ClassRef getSystemObjectClass() {
		return fSystemObjectClass;
	}
	
	public ClassRef getSystemVoidClass() {
		return fSystemVoidClass;
	}
	
	/// <summary>
	/// Compares each AssemblyRef's name with the requested name string in order and returns the
	/// first match, or null when nothing matches.
	/// </summary>
	private AssemblyRef getAssembly( IContainerName name ) {
		lock (fLock) {
			foreach( AssemblyRef assembly in fAssemblies) {
				if ( assembly.Name().Equals( name.getNameString() ) ) {
					return assembly;
				}
			}
		}
		return null;
	}
	
	private void putAssembly( AssemblyRef a ) {
		lock (fLock) {
			fAssemblies.Add( a );
		}
	}
	
	/// <summary>
	/// First tries the agent assembly that can actually be loaded at run time. If that fails, it
	/// falls back to the executing assembly's identity. The environment overrides are applied
	/// afterwards in both cases, so they take precedence over either source.
	/// </summary>
	private AssemblyRef defineAgentAssembly( String configuredAgentAssemblyNameString, 
			System.Reflection.AssemblyName loadedAgentAssemblyName ) {
		AssemblyRef assembly = loadRuntimeAgentAssemblyRef( configuredAgentAssemblyNameString, loadedAgentAssemblyName );
		if ( assembly == null ) {
			assembly = loadCompileTimeAgentAssemblyRef( configuredAgentAssemblyNameString );
		}
		overrideAgentVersionInfo( assembly );
		overrideAgentPublicKeyToken( assembly );
		return assembly;
	}
	
	private AssemblyRef loadRuntimeAgentAssemblyRef( String name, System.Reflection.AssemblyName loadedAgentAssemblyName ) {
		try {
			// When no loaded name is passed in, the assembly is loaded by its simple name only to
			// read its full identity, meaning its version and public key token.
			if ( loadedAgentAssemblyName == null ) {
				System.Reflection.AssemblyName assemblyName = new System.Reflection.AssemblyName();
				assemblyName.Name = name;
				Assembly assembly = Assembly.Load( assemblyName );
				loadedAgentAssemblyName = assembly.GetName();
			}
			AssemblyRef agentAssembly = faultInAssembly( com.melsabex.util.classfile.dotnet.AssemblyName.getAssemblyNameFromSimpleName( loadedAgentAssemblyName.Name ) );
			agentAssembly.AddVersionInfo( loadedAgentAssemblyName.Version.Major, loadedAgentAssemblyName.Version.Minor,
				loadedAgentAssemblyName.Version.Build, loadedAgentAssemblyName.Version.Revision );
			agentAssembly.AddKeyToken( loadedAgentAssemblyName.GetPublicKeyToken() );
			return agentAssembly;
		} catch (Exception e) {
			fFeedback.trace( new com.melsabex.util.feedback.Module("Ammunition"), "Unable to load the melsabex.Agent assembly", e );
		}
		return null;
	}
	
	private AssemblyRef loadCompileTimeAgentAssemblyRef( String name ) {
		// Puts the version and public key token of the assembly that
		// CoreCompat.GetExecutingAssembly returns under the configured agent name.
		Assembly assembly = CoreCompat.GetExecutingAssembly();
		Version version = assembly.GetName().Version;
		AssemblyRef agentAssembly = faultInAssembly( com.melsabex.util.classfile.dotnet.AssemblyName.getAssemblyName( name ) );
		agentAssembly.AddVersionInfo( version.Major, version.Minor, version.Build, version.Revision );
		agentAssembly.AddKeyToken( assembly.GetName().GetPublicKeyToken() );
		return agentAssembly;
	}

	private void overrideAgentVersionInfo( AssemblyRef assembly ) {
		// This override is optional: an unset or empty variable leaves the version unchanged.
		String rawVersionString = Environment.GetEnvironmentVariable( "INTROSCOPE_PROBEBUILDER_AGENT_ASSEMBLY_VERSION" );
		if ( rawVersionString != null && rawVersionString.Length > 0  ) {
			try {
				int dotPos = rawVersionString.IndexOf('.');
				if ( dotPos >= 0 ) {
					int majorVersion = Int32.Parse( rawVersionString.Substring(0, dotPos) );
					rawVersionString = rawVersionString.Substring( dotPos + 1 );
					dotPos = rawVersionString.IndexOf('.');
					if ( dotPos >= 0 ) {
						int minorVersion = Int32.Parse( rawVersionString.Substring(0, dotPos) );
						rawVersionString = rawVersionString.Substring( dotPos + 1 );
						dotPos = rawVersionString.IndexOf('.');
						if ( dotPos >= 0 ) {
							int buildVersion = Int32.Parse( rawVersionString.Substring(0, dotPos) );
							rawVersionString = rawVersionString.Substring( dotPos + 1 );
							// Everything after the third dot is parsed as one number. With
							// "1.2.3.4.5", Int32.Parse throws on "4.5" and the catch below logs it
							// without changing the version.
							int revisionVersion = Int32.Parse( rawVersionString );
							assembly.AddVersionInfo( majorVersion, minorVersion, buildVersion, revisionVersion );
							fFeedback.debug( String.Format( "Using Agent version [{0}.{1}.{2}.{3}]", 
								majorVersion, minorVersion, buildVersion, revisionVersion ) );
						} else {
							fFeedback.debug( "Agent version string is missing the third '.' separator" );
						}
					} else {
						fFeedback.debug( "Agent version string is missing the second '.' separator" );
					}
				} else {
					fFeedback.debug( "Agent version string is missing the first '.' separator" );
				}
			} catch ( Exception e ) {
				fFeedback.debug( "A problem occurred while parsing the Agent version string", e );
			}
		}
	}
	
	private void overrideAgentPublicKeyToken( AssemblyRef assembly ) {
		String rawPublicKeyToken = Environment.GetEnvironmentVariable( "INTROSCOPE_PROBEBUILDER_AGENT_ASSEMBLY_PUBLIC_KEY_TOKEN" );
		if ( rawPublicKeyToken != null && rawPublicKeyToken.Length > 0 ) {
			// Sixteen hex characters encode the eight-byte token, two characters per byte.
			if ( rawPublicKeyToken.Length == 16 ) {
				try {
					byte[] publicKeyToken = new byte[8];
					for( int i = 0; i < publicKeyToken.Length; i++ ) {
						// Byte i comes from characters 2i and 2i+1, so i = 3 reads characters 6
						// and 7.
						String rawTokenByte = rawPublicKeyToken.Substring( i * 2, 2 );
						// HexNumber accepts either letter case. A pair that is not hex throws
						// before AddKeyToken is reached, so the existing token stays and the catch
						// below logs the error.
						publicKeyToken[i] = Byte.Parse( rawTokenByte, System.Globalization.NumberStyles.HexNumber );
					}
					assembly.AddKeyToken( publicKeyToken );
					// The hex strings for the debug message are built only when debug output is
					// enabled.
					if ( fFeedback.isDebugEnabled() ) {
						String[] hexedStrings = new String[publicKeyToken.Length];
						for( int i = 0; i < publicKeyToken.Length; i++ ) {
							hexedStrings[i] = publicKeyToken[i].ToString( "X2" );
						}
						fFeedback.debug( String.Format( "Using Agent public key token [0x{0}, 0x{1}, 0x{2}, 0x{3}, 0x{4}, 0x{5}, 0x{6}, 0x{7}]",
							hexedStrings ) );
					}
				} catch ( Exception e ) {
					fFeedback.debug( "A problem occurred while parsing the Agent public key token", e );
				}
			} else {
				fFeedback.debug( "Expected Agent public key token to be 16 characters long" );
			}
		}
	}
	
	/// <summary>
	/// Returns the registered AssemblyRef whose name equals the requested name string, creating and
	/// registering one on the first request, so repeated calls give the same instance. The lookup
	/// and the add happen under a single hold of fLock, so two threads cannot both add the same
	/// name.
	/// </summary>
	public AssemblyRef faultInAssembly( IContainerName name ) {
		Assertion.melsabexAssert( name != null );
		lock (fLock) {
			AssemblyRef assemblyRef = getAssembly( name );
			if ( assemblyRef == null ) {
				assemblyRef = new AssemblyRef( name.getNameString() );
				fAssemblies.Add( assemblyRef );
			}
			return assemblyRef;
		}
	}

	public ClassRef faultInClass( AssemblyRef a, IClassName name ) {
		lock (fLock) {
			// Within the given assembly, a class is keyed by its package and simple name. The
			// first request adds it and later requests get the existing ClassRef.
			ClassRef cr = a.GetClass( name.getPackageName().getNameString(), name.getNameString() );
			if ( cr == null ) {
				cr = a.AddClass( name.getPackageName().getNameString(), name.getNameString() );
			}
			return cr;
		}
	}

	public ClassRef faultInClass( IClassName name ) {
		// A class name without a container cannot be tied to an assembly, so it is rejected.
		if ( !name.hasContainerName() ) {
			throw new InvalidClassNameException( name.getPackageAndNameString() );
		}
		AssemblyRef a = faultInAssembly( name.getContainerName() );
		return faultInClass( a, name );
	}
	
	private MethodRef faultInMethod( ClassRef c, IMethodName m, CallConv callingConvention) {
		if ( !m.hasSignature() ) {
			throw new InvalidMethodNameException( null, m.getNameString() );
		}
		// Parameter types are resolved before the lock is taken. Each one faults in its class, and
		// that class's assembly, through getClassRefFromName.
		ClassRef[] formals = convertMethodSignatureToParameterArray( m.getSignature() );
		lock (fLock) {
			// Lookup uses the name and the parameter types, so overloads are kept apart. The
			// return type and callingConvention are used only when the method is first added; an
			// existing method keeps the convention it was created with.
			MethodRef methodRef = c.GetMethod( m.getNameString(), formals );
			if ( methodRef == null ) {
				ClassRef resultType = convertMethodSignatureToResultType( m.getSignature() );
				methodRef = c.AddMethod( m.getNameString(), resultType, formals );
				methodRef.AddCallConv( callingConvention );
			}
			return methodRef;
		}
	}

	private MethodRef faultInMethod( IClassName className, IMethodName m, CallConv callingConvention) {
		ClassRef c = faultInClass( className );
		return faultInMethod( c, m, callingConvention );
	}
	
	private FieldRef faultInField( ClassRef c, IFieldName f) {
		if ( !f.hasSignature() ) {
			throw new InvalidFieldNameException( null, f.getNameString() );
		}
		// The field type is resolved even when the field already exists, so its class and assembly
		// get faulted in either way.
		ClassRef fieldType = convertSlotSignatureToClassRef( f.getSignature() );
		lock (fLock) {
			// Fields are looked up by name only, so a hit returns the existing FieldRef whatever
			// type it was recorded with.
			FieldRef fieldRef = c.GetField( f.getNameString() );
			if ( fieldRef == null ) {
				fieldRef = c.AddField( f.getNameString(), fieldType );
			}
			return fieldRef;
		}
	}
	
	private FieldRef faultInField( IClassName className, IFieldName f) {
		ClassRef c = faultInClass( className );
		return faultInField( c, f );
	}
	
	// We mostly use this for name-matching out of the DG file.
	
	public ClassRef getClassRefFromName( IClassName name ) {
		ClassRef cr = faultInClass( name );
		Assertion.melsabexAssert( cr != null );
		return cr;
	}
			
	public MethodRef getMethodRefFromName( FullyQualifiedMethodName fullName,
			CallConv callingConvention) {
		return getMethodRefFromName( fullName.getClassName(), fullName.getMethodName(), callingConvention );
	}
	
	public MethodRef getMethodRefFromName( IClassName className, IMethodName methodName, 
			CallConv callingConvention) {
		MethodRef mr = faultInMethod( className, methodName, callingConvention );
		return mr;
	}
		
	public FieldRef getFieldRefFromName( FullyQualifiedFieldName fullName ) {
		return getFieldRefFromName( fullName.getClassName(), fullName.getFieldName() );
	}
	
	public FieldRef getFieldRefFromName( IClassName className, IFieldName fieldName ) {
		FieldRef fr = faultInField( className, fieldName );
		Assertion.melsabexAssert( fr != null );
		return fr;
	}

	public ClassRef[] convertMethodSignatureToParameterArray( IMethodSignature signature ) {
		// A signature with no parameters gives an empty array. Each parameter's signature string
		// is parsed as a class name and faulted in, so a parameter type without a container name
		// throws InvalidClassNameException.
		ClassRef[] formalTypes = new ClassRef[ signature.getParameterCount() ];
		for ( int i = 0; i < signature.getParameterCount(); i++ ) {
			ISlotSignature s = signature.getParameterSignatureByIndex( i );
			IClassName formalName = ClassName.getClassName( s.getSignatureString() );
			formalTypes[i] = getClassRefFromName( formalName );
		}
		return formalTypes;
	}
	
	public ClassRef convertSlotSignatureToClassRef( ISlotSignature signature ) {
		IClassName fieldClassName = ClassName.getClassName( signature.getSignatureString() );
		ClassRef fieldType = getClassRefFromName( fieldClassName );
		return fieldType;
	}
	
	public ClassRef convertMethodSignatureToResultType( IMethodSignature signature ) {
		// The return slot is resolved the same way as a field's type.
		ISlotSignature s = signature.getReturnSlotSignature();
		return convertSlotSignatureToClassRef( s );
	}
}
}

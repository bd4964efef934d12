/*
 * Builds and caches the assembly, class, method and field references that instrumented IL refers
 * to. Each reference is created on its first request and the same object is returned afterwards.
 * The constructor registers mscorlib with its Void, Object and Exception classes. It then resolves
 * the agent assembly, trying an already loaded or loadable agent first and falling back to the
 * executing assembly, and lets two environment variables override the agent's version and public
 * key token. Name-based lookups go through faultInAssembly, faultInClass, faultInMethod and
 * faultInField, which search and add under one shared lock, so concurrent callers asking for the
 * same name share one reference.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

using com.melsabex.dotnetglue;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.classfile;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi;
using com.melsabex.diagnos.personality.dotnet.common;


namespace  com.melsabex.diagnos.personality.dotnet.perwapi
{

 public sealed class EveryTimeAmmunition : IAmmunition {

  private readonly IModuleFeedbackChannel fFeedback;
  private readonly DGCompilerSettings     fSettings;
  /// <summary>
  /// Holds every AssemblyRef known to this instance, searched linearly by name; the first match
  /// wins.
  /// </summary>
  private readonly IList                    fAssemblies;
  /// <summary>
  /// Guards fAssemblies and each lookup-then-add step, so a name is added at most once even with
  /// concurrent callers.
  /// </summary>
  private readonly object                 fLock;

  private readonly AssemblyRef fSystemAssembly;
  private readonly ClassRef        fSystemObjectClass;
  private readonly ClassRef        fSystemExceptionClass;
  private readonly ClassRef        fSystemVoidClass;
  private readonly AssemblyRef fAgentAssembly;
  private readonly MethodRef fInstrumentationMarkerAttributeMethod;
  private readonly IClassName      fInstrumentationMarkerClassName;
  /// <summary>
  /// Null until the first getAmmunition call.
  /// </summary>
  private Ammunition               fFaultedInAmmunition;

  public EveryTimeAmmunition (IModuleFeedbackChannel feedback,
                              IStringLocalizer localizer,
                              DGCompilerSettings settings,
                              String configuredAgentAssemblyNameString,
                              System.Reflection.AssemblyName loadedAgentAssemblyName)
  {
   // Must exist before putAssembly and defineAgentAssembly run below, because both lock on it.
   fLock     = new Object ();
   fFeedback = feedback;
   fSettings = settings;


   // ---------------  Create AssemblyRefs for references to common assemblies
   fAssemblies = new ArrayList ();
      AssemblyRef mscorlibAssembly = MSCorLib.mscorlib;

      ClassRef System_Void = mscorlibAssembly.GetClass ("System", "Void");
      ClassRef System_Object = mscorlibAssembly.GetClass ("System", "Object");
      ClassRef System_Exception = mscorlibAssembly.GetClass ("System", "Exception");

      // Registering mscorlib here lets later lookups by its name find this instance instead of
      // creating a second AssemblyRef.
      putAssembly(mscorlibAssembly);

   fSystemAssembly    = mscorlibAssembly;
   fSystemObjectClass = System_Object;
   fSystemExceptionClass = System_Exception;
      fSystemVoidClass = System_Void;

   // Relies on fAssemblies and fLock already being set, because the agent assembly is registered
   // through faultInAssembly.
   fAgentAssembly = defineAgentAssembly (configuredAgentAssemblyNameString,
                                         loadedAgentAssemblyName);
   ClassRef agentMelsabexAttributeClassRef = new ClassRef (fAgentAssembly, "com.melsabex.introscope.agent.runtime.dotnet", "MelsabexAttribute");
   Assertion.melsabexAssert (agentMelsabexAttributeClassRef != null);
   fAgentAssembly.AddClass (agentMelsabexAttributeClassRef);

   // The marker attribute's instance constructor returns Void and takes no parameters.
   fInstrumentationMarkerAttributeMethod = agentMelsabexAttributeClassRef.AddMethod (KDotNetPersonalityConstants.kInstanceConstructorMethodNameString, System_Void, new ClassRef[0]);

   Assertion.melsabexAssert (fInstrumentationMarkerAttributeMethod != null);
   // The constructor is an instance method, so the reference needs the Instance calling
   // convention.
   fInstrumentationMarkerAttributeMethod.AddCallConv (CallConv.Instance);

   // The marker class name is built from the agent assembly's simple name, so it names the same
   // assembly as fAgentAssembly.
   IContainerName agentContainerName = com.melsabex.util.classfile.dotnet.AssemblyName.getAssemblyNameFromSimpleName (fAgentAssembly.Name());
   fInstrumentationMarkerClassName = com.melsabex.util.classfile.dotnet.ClassName.getStandardClassName (agentContainerName,
                                                                                                    "com.melsabex.introscope.agent.runtime.dotnet",
                                                                                                    "MelsabexAttribute");
  }


  /// <summary>
  /// Created on the first call and reused on every later call.
  /// </summary>
  public Ammunition getAmmunition () {
   if (fFaultedInAmmunition == null)
    fFaultedInAmmunition = new Ammunition (this);
   return fFaultedInAmmunition;
  }

  public IClassName getProbeBuilderEntryPointImplementor () {
   // This class name comes from the compiler settings, not from the reference cache.
   return fSettings.getInstrumentationTraceClass ();
  }

  public IClassName getInstrumentationMarkerClassName ()  {
   return fInstrumentationMarkerClassName;
  }

  public MethodRef getInstrumentationMarkerAttributeMethod ()  {
   return fInstrumentationMarkerAttributeMethod;
  }

  public AssemblyRef getAgentAssemblyRef () {
   return fAgentAssembly;
  }


	public ClassRef getRawExceptionClass ()
  {
	  return fSystemExceptionClass;
  }

  public AssemblyRef getSystemAssemblyRef () {
   return fSystemAssembly;
  }

  /// <summary>
  /// Unlike getRawExceptionClass, this builds a new ClassRef on each call instead of returning the
  /// cached mscorlib Exception class.
  /// </summary>
  public ClassRef getSystemExceptionClass () {
        return new ClassRef (fSystemAssembly, "System", "Exception");
  }

  public ClassRef getSystemObjectClass () {
   return fSystemObjectClass;
  }

  public ClassRef getSystemVoidClass () {
   return fSystemVoidClass;
  }

  //-------------------------------------------------------------

  private AssemblyRef getAssembly (IContainerName name) {
   // Compares each assembly's Name() with the requested name string by exact equality; returns
   // null when nothing matches.
   AssemblyRef result = null;
   lock (fLock) {
    IEnumerator iterator = fAssemblies.GetEnumerator();
    while (iterator.MoveNext()) {
     AssemblyRef assembly = (AssemblyRef) iterator.Current;
     if (assembly.Name().Equals (name.getNameString())) {
      result = assembly;
      break;
     }
    }
   }

   return result;
  }

  /// <summary>
  /// Appends without checking for an existing entry of the same name.
  /// </summary>
  private void putAssembly (AssemblyRef a) {
   lock (fLock) {
    fAssemblies.Add (a);
   }
  }

  // We redefine the Agent Assembly rather than just reusing the one already defined for
  // the client code so that we can add a Version and a KeyToken which better mimick what
  // the runtime might expect.
  private AssemblyRef defineAgentAssembly (String configuredAgentAssemblyNameString,
                                           System.Reflection.AssemblyName loadedAgentAssemblyName) {
   // A null result means the agent could not be loaded at run time; the fallback then takes the
   // version and key token from the executing assembly. The environment overrides below are
   // applied last, so they win over either source.
   AssemblyRef agentAssemblyRef = loadRuntimeAgentAssemblyRef (configuredAgentAssemblyNameString,
                                                               loadedAgentAssemblyName);
   if (agentAssemblyRef == null) {
    agentAssemblyRef = loadCompileTimeAgentAssemblyRef (configuredAgentAssemblyNameString);
   }

   // At this point the Agent assembly name has been determined (either from the Agent which
   // is running on the system or from the configured name or from the hard-coded value).

   // We want the version information so that the runtime has the best chance of being
   // able to correctly find the assemblies (through the Introscope probe) when the
   // instrumented code is executed.  If we're currently running with the real Agent
   // then we should be able to extract the Version immediately.  Otherwise we have
   // to get the Version from the environment variable.
   overrideAgentVersionInfo (agentAssemblyRef);

   // We want to override the PublicKeyToken so that the runtime has a better chance of
   // being able to correctly find the assemblies (through the Introscope probe) when the
   // instrumented code is executed.  If we're currently running with the real Agent
   // then we should be able to extract the PublicKeyToken immediately.  Otherwise we have
   // to get the PublicKeyToken from the environment variable.
   overrideAgentPublicKeyToken (agentAssemblyRef);

   return agentAssemblyRef;
  }

  /// <summary>
  /// With no loaded name supplied, tries Assembly.Load with only the configured simple name. Any
  /// exception, whether from loading or from reading the version, is traced and turned into a null
  /// result, which sends defineAgentAssembly to its fallback.
  /// </summary>
  private AssemblyRef loadRuntimeAgentAssemblyRef (String name,
                                                   System.Reflection.AssemblyName loadedAgentAssemblyName) {
   try {
    if (loadedAgentAssemblyName == null) {
     System.Reflection.AssemblyName configuredAssemblyName = new System.Reflection.AssemblyName ();
     configuredAssemblyName.Name = name;
     System.Reflection.Assembly agentAssembly = System.Reflection.Assembly.Load (configuredAssemblyName);
     loadedAgentAssemblyName = agentAssembly.GetName ();
    }
    // Fault this in so that it's used if/when the IL is emitted
    AssemblyRef resultAssemblyRef = faultInAssembly (com.melsabex.util.classfile.dotnet.AssemblyName.getAssemblyNameFromSimpleName (loadedAgentAssemblyName.Name));

    // These change from build to build, so we want to set them to the right value
    // in order to help the PE loader work correctly.
    resultAssemblyRef.AddVersionInfo (loadedAgentAssemblyName.Version.Major,
                                      loadedAgentAssemblyName.Version.Minor,
                                      loadedAgentAssemblyName.Version.Build,
                                      loadedAgentAssemblyName.Version.Revision);
    resultAssemblyRef.AddKeyToken (loadedAgentAssemblyName.GetPublicKeyToken());
    return resultAssemblyRef;
   } catch (Exception e) {
    fFeedback.trace (new com.melsabex.util.feedback.Module ("Ammunition"), "Unable to load the melsabex.Agent assembly", e);
   }
   return null;
  }

  /// <summary>
  /// Registers the configured name and copies the version and public key token of the assembly
  /// returned by CoreCompat.GetExecutingAssembly.
  /// </summary>
  private AssemblyRef loadCompileTimeAgentAssemblyRef (String name) {
   System.Reflection.Assembly compiletimeAgentAssembly = CoreCompat.GetExecutingAssembly();
   Version compiletimeAgentVersion = compiletimeAgentAssembly.GetName().Version;

   AssemblyRef resultAssemblyRef = faultInAssembly (com.melsabex.util.classfile.dotnet.AssemblyName.getAssemblyName (name));
   // These change from build to build, so we want to set them to the right value
   // in order to help the PE loader work correctly.
   resultAssemblyRef.AddVersionInfo (compiletimeAgentVersion.Major, compiletimeAgentVersion.Minor, compiletimeAgentVersion.Build, compiletimeAgentVersion.Revision);
   resultAssemblyRef.AddKeyToken (compiletimeAgentAssembly.GetName().GetPublicKeyToken());
   return resultAssemblyRef;
  }

  private void overrideAgentVersionInfo (AssemblyRef assembly) {
   String versionString = Environment.GetEnvironmentVariable ("INTROSCOPE_PROBEBUILDER_AGENT_ASSEMBLY_VERSION");
   if (versionString != null && versionString.Length > 0) {
    try {
     int i = versionString.IndexOf ('.');
     if (i >= 0) {
      int major = int.Parse (versionString.Substring (0, i));
      versionString = versionString.Substring (i+1);
      i = versionString.IndexOf ('.');
      if (i >= 0) {
       int minor = int.Parse (versionString.Substring (0, i));
       versionString = versionString.Substring (i+1);
       i = versionString.IndexOf ('.');
       if (i >= 0) {
        int build = int.Parse (versionString.Substring (0, i));
        versionString = versionString.Substring (i+1);
        int revision = int.Parse (versionString);
        assembly.AddVersionInfo (major, minor, build, revision);
        fFeedback.debug (string.Format ("Using Agent version [{0}.{1}.{2}.{3}]", major, minor, build, revision));
       } else {
        fFeedback.debug ("Agent version string is missing the third '.' separator");
       }
      } else {
       fFeedback.debug ("Agent version string is missing the second '.' separator");
      }
     } else {
      fFeedback.debug ("Agent version string is missing the first '.' separator");
     }
    } catch (Exception e) {
     fFeedback.debug ("A problem occurred while parsing the Agent version string", e);
    }
   }
  }

  /// <summary>
  /// Expects 16 hexadecimal characters, which give 8 bytes taken two characters at a time, so byte
  /// n comes from characters 2n and 2n+1. The token is applied only after all eight bytes parse. A
  /// bad character or a wrong length leaves the earlier token in place. An unset or empty variable
  /// does nothing.
  /// </summary>
  private void overrideAgentPublicKeyToken (AssemblyRef assembly) {
   String tokenString = Environment.GetEnvironmentVariable ("INTROSCOPE_PROBEBUILDER_AGENT_ASSEMBLY_PUBLIC_KEY_TOKEN");
   if (tokenString != null && tokenString.Length > 0) {
    if (tokenString.Length == 16) {
     try {
      byte[] tokenBytes = new byte[8];
      for (int n=0; n<tokenBytes.Length; ++n) {
       String tokenByteHex = tokenString.Substring (n * 2, 2);
       tokenBytes[n] = byte.Parse (tokenByteHex, NumberStyles.HexNumber);
      }
      assembly.AddKeyToken (tokenBytes);
      // The display strings are built only when debug output is on.
      if (fFeedback.isDebugEnabled ()) {
       String[] tokenByteStrings = new String[tokenBytes.Length];
       for (int n=0; n<tokenBytes.Length; ++n) {
        tokenByteStrings[n] = tokenBytes[n].ToString ("X2");
       }
       // The string array binds directly as the params object array, so the eight placeholders
       // take the eight byte strings.
       fFeedback.debug (String.Format ("Using Agent public key token [0x{0}, 0x{1}, 0x{2}, 0x{3}, 0x{4}, 0x{5}, 0x{6}, 0x{7}]", tokenByteStrings));
      }
     } catch (Exception e) {
      fFeedback.debug ("A problem occurred while parsing the Agent public key token", e);
     }
    } else {
     fFeedback.debug ("Expected Agent public key token to be 16 characters long");
    }
   }
  }

  /// <summary>
  /// Searching and adding inside one lock means concurrent callers with the same name get one
  /// shared AssemblyRef. A newly created reference carries only the name, with no version or key
  /// token.
  /// </summary>
  public AssemblyRef faultInAssembly (IContainerName name) {
   Assertion.melsabexAssert (name != null);
   AssemblyRef result;
   lock (fLock) {
    result = getAssembly (name);
    if (result == null) {
     result = new AssemblyRef (name.getNameString ());
     fAssemblies.Add (result);
    }
   }
   return result;
  }

  /// <summary>
  /// Classes are keyed by the package name string plus the simple name within the given assembly.
  /// </summary>
  public ClassRef faultInClass (AssemblyRef a, IClassName name) {
   ClassRef result;
   lock (fLock) {
    result = a.GetClass (name.getPackageName().getNameString(), name.getNameString());
    if (result == null)
     result = a.AddClass (name.getPackageName().getNameString(), name.getNameString());
   }
   return result;
  }

  /// <summary>
  /// A class name without a container name cannot be placed in an assembly, so it is rejected.
  /// Otherwise the assembly is faulted in first.
  /// </summary>
  public ClassRef faultInClass (IClassName name) {
   if (!name.hasContainerName())
    throw new com.melsabex.util.classfile.InvalidClassNameException (name.getPackageAndNameString());
   AssemblyRef a = faultInAssembly (name.getContainerName());
   return faultInClass (a, name);
  }

  /// <summary>
  /// Methods are looked up by name and parameter ClassRefs; the return type is not part of the key.
  /// Parameter conversion runs before the lock and may fault in further assemblies and classes. The
  /// calling convention is applied only to a newly created method, so an existing one keeps its
  /// own.
  /// </summary>
  private MethodRef faultInMethod (ClassRef c, IMethodName m, CallConv callingConvention) {
   if (!m.hasSignature())
    throw new com.melsabex.util.classfile.InvalidMethodNameException (null, m.getNameString());

   ClassRef[] parameters = convertMethodSignatureToParameterArray (m.getSignature());

   MethodRef result;
   lock (fLock) {
    result = c.GetMethod (m.getNameString(), parameters);
    if (result == null) {
     // We still need to get the result type for any methods with parameters.
     ClassRef resultType = convertMethodSignatureToResultType (m.getSignature());

     result = c.AddMethod (m.getNameString(), resultType, parameters);
			result.AddCallConv (callingConvention);
   }
  }
   return result;
  }

  private MethodRef faultInMethod (IClassName className, IMethodName m, CallConv callingConvention) {
   ClassRef c = faultInClass (className);
   return faultInMethod (c, m, callingConvention);
  }

  /// <summary>
  /// The field's type is resolved, and may be faulted in, even when the field already exists. The
  /// lookup uses only the field name, so the existing field's type is not compared.
  /// </summary>
  private FieldRef faultInField (ClassRef c, IFieldName f) {
   if (!f.hasSignature())
    throw new com.melsabex.util.classfile.InvalidFieldNameException (null, f.getNameString());
   ClassRef signatureClass = convertSlotSignatureToClassRef (f.getSignature());

   FieldRef result;
   lock (fLock) {
    result = c.GetField (f.getNameString());
    if (result == null) {
     result = c.AddField (f.getNameString(), signatureClass);
    }
   }
   return result;
  }

  private FieldRef faultInField (IClassName className, IFieldName f) {
   ClassRef c = faultInClass (className);
   return faultInField (c, f);
  }

  public ClassRef getClassRefFromName (IClassName name) {
   ClassRef result = faultInClass (name);
   Assertion.melsabexAssert (result != null);
   return result;
  }

  public MethodRef getMethodRefFromName (FullyQualifiedMethodName fullName, CallConv callingConvention) {
   return getMethodRefFromName (fullName.getClassName(), fullName.getMethodName(), callingConvention);
  }

  public MethodRef getMethodRefFromName (IClassName className, IMethodName methodName, CallConv callingConvention) {
   MethodRef result = faultInMethod (className, methodName, callingConvention);
   return result;
  }

  public FieldRef getFieldRefFromName (FullyQualifiedFieldName fullName) {
   return getFieldRefFromName (fullName.getClassName(), fullName.getFieldName());
  }

  public FieldRef getFieldRefFromName (IClassName className, IFieldName fieldName) {
   FieldRef result = faultInField (className, fieldName);
   Assertion.melsabexAssert (result != null);
   return result;
  }

  /// <summary>
  /// Keeps parameter order, and zero parameters give an empty array. Each parameter's signature
  /// string is parsed into a class name and faulted in. If a parsed name has no container name,
  /// faultInClass throws InvalidClassNameException.
  /// </summary>
  public ClassRef[] convertMethodSignatureToParameterArray (IMethodSignature signature) {
   ClassRef[] parameters = new ClassRef[signature.getParameterCount()];
   for (int n=0; n<signature.getParameterCount(); ++n) {
    ISlotSignature thisParameter = signature.getParameterSignatureByIndex (n);
    IClassName thisClassName = com.melsabex.util.classfile.dotnet.ClassName.getClassName (thisParameter.getSignatureString());
    parameters[n] = getClassRefFromName (thisClassName);
   }
   return parameters;
  }

  public ClassRef convertSlotSignatureToClassRef (ISlotSignature signature) {

   IClassName signatureClassName = com.melsabex.util.classfile.dotnet.ClassName.getClassName (signature.getSignatureString());
   return getClassRefFromName (signatureClassName);
  }

  /// <summary>
  /// The return slot is resolved the same way as any field or parameter type.
  /// </summary>
  public ClassRef convertMethodSignatureToResultType (IMethodSignature signature)
  {
   ISlotSignature returnValue = signature.getReturnSlotSignature();
   return convertSlotSignatureToClassRef (returnValue);
  }

 }
}

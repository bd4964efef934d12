using com.melsabex.util.classfile;
namespace com.melsabex.introscope.agent.trace
{
	
	/// <summary>
	/// Immutable naming data for one probe: the probe's declared class, method and descriptor, plus
	/// the runtime class name split into its parts.
	/// </summary>
	public sealed class ProbeIdentification
	{
		public ProbeIdentification(System.String probeClassName, System.String probeMethodName, System.String probeMethodDescriptor, System.String runtimeFullClassName)
		{
			fProbeClassName = probeClassName;
			fProbeMethodName = probeMethodName;
			fProbeMethodDescriptor = probeMethodDescriptor;
			fRuntimeFullClassName = runtimeFullClassName;
			// The derived name parts are computed once here so the getters cost nothing on the
			// tracing path.
			fRuntimeContainerName = NameUtilities.parseContainerName(runtimeFullClassName);
			fRuntimePackageName = NameUtilities.parsePackageName(runtimeFullClassName);
			fRuntimeSimpleClassName = NameUtilities.parseSimpleClassName(runtimeFullClassName);
			fRuntimePackageAndClassName = NameUtilities.parsePackageAndClassName(fRuntimeFullClassName);
		}
		
		/// <summary>
		/// Builds the identification from a modeled method; the probe class and the runtime class
		/// are the same name in this case.
		/// </summary>
		public ProbeIdentification(IModeledMethod method)
		{
			IMethodName fullMethodName = method.getMethodName();
			fRuntimeFullClassName = method.getModeledClass().getClassName().getContainerAndPackageAndNameString();
			fProbeClassName = fRuntimeFullClassName;
			fProbeMethodName = fullMethodName.getNameString();
			fProbeMethodDescriptor = fullMethodName.getSignature().getSignatureString();
			fRuntimeContainerName = NameUtilities.parseContainerName(fRuntimeFullClassName);
			fRuntimePackageName = NameUtilities.parsePackageName(fRuntimeFullClassName);
			fRuntimeSimpleClassName = NameUtilities.parseSimpleClassName(fRuntimeFullClassName);
			fRuntimePackageAndClassName = NameUtilities.parsePackageAndClassName(fRuntimeFullClassName);
		}
		
		public System.String getProbeClassName()
		{
			return fProbeClassName;
		}
		
		public System.String getProbeMethodName()
		{
			return fProbeMethodName;
		}
		
		public System.String getProbeMethodDescriptor()
		{
			return fProbeMethodDescriptor;
		}
		
		public System.String getRuntimeFullClassName()
		{
			return fRuntimeFullClassName;
		}
		
		public System.String getRuntimeSimpleClassName()
		{
			return fRuntimeSimpleClassName;
		}
		
		public System.String getRuntimeContainerName()
		{
			return fRuntimeContainerName;
		}
		
		public System.String getRuntimePackageName()
		{
			return fRuntimePackageName;
		}
		
		public System.String getRuntimePackageAndClassName()
		{
			return fRuntimePackageAndClassName;
		}
		
		/// <summary>Class to which the probe is attached according to the mkip file.</summary>
		private System.String fProbeClassName;
		
		/// <summary>Name of the method as speified in the mkip file.</summary>
		private System.String fProbeMethodName;
		
		/// <summary>Fully qualified signature of the method as speified in the mkip file.</summary>
		private System.String fProbeMethodDescriptor;
		
		/// <summary>Class of the object that's instrumented by the probe.</summary>
		private System.String fRuntimeFullClassName;
		
		/// <summary>Container for the above class name.</summary>
		private System.String fRuntimeContainerName;
		
		/// <summary>Package for the above full class name.</summary>
		private System.String fRuntimePackageName;
		
		/// <summary>Simple class name (sans-package, sans-container) for the above full class name.</summary>
		private System.String fRuntimeSimpleClassName;
		
		/// <summary>Package-and-qualified runtime full class name.</summary>
		private System.String fRuntimePackageAndClassName;
	}
}

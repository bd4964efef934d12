/*
 * Scans one directory, without recursion, for files matching "*.ext.dll" and turns each usable one
 * into an AssemblyExtensionProxy. Before building a proxy it reads the file's metadata directly,
 * without loading it, to find the string stored in its TargetFrameworkAttribute. That string
 * decides whether the assembly targets .NET Standard or .NET Core, and the assembly is kept only
 * when this matches the kind of runtime currently executing. Each candidate is handled in its own
 * try block, so a bad file is reported through the feedback channel and skipped while the scan
 * goes on.
 */
using System;
using System.Collections;
using com.melsabex.util.io;
using Directory = System.IO.Directory;
using File = com.melsabex.util.io.ExtendedFile;
using Path = System.IO.Path;
using FileStream = System.IO.FileStream;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Reflection.Metadata.Ecma335;
using com.melsabex.dotnetglue;

namespace com.melsabex.util.@extension
{

	/// <summary> Extension locator that locates extension assemblies in a single
	/// directory without looking in subdirectories.  Extensions should
	/// be put in assemblies named "*.ext.dll" and copied to the directory whose name is passed
	/// to the constructor as "directoryWithJars".
	/// </summary>
	public class ShallowAssemblyExtensionLocator : IExtensionLocator
	{

		private readonly com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		private readonly com.melsabex.util.text.IStringLocalizer fLocalizer;
		/// <summary>
		/// Directory to scan; the constructor asserts that its getFile() is non-null because the
		/// locate method calls getAbsolutePath on it.
		/// </summary>
		private readonly File fDirectory;

        public ShallowAssemblyExtensionLocator(com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.text.IStringLocalizer localizer, com.melsabex.util.io.ExtendedFile directoryWithJars)
        {
            com.melsabex.wilyassert.Assertion.melsabexAssert(feedback != null);
            com.melsabex.wilyassert.Assertion.melsabexAssert(localizer != null);
            com.melsabex.wilyassert.Assertion.melsabexAssert(directoryWithJars != null);
            com.melsabex.wilyassert.Assertion.melsabexAssert(directoryWithJars.getFile() != null);

            fFeedback = feedback;
            fLocalizer = localizer;
            fDirectory = directoryWithJars;
        }

		private com.melsabex.util.feedback.IModuleFeedbackChannel getFeedback()
		{
			return fFeedback;
		}

		private com.melsabex.util.text.IStringLocalizer getLocalizer()
		{
			return fLocalizer;
		}

		/// <seealso cref="IExtensionLocator.IExtensionLocator_locateExtensionProxies">
		/// </seealso>
		public IExtensionProxy[] IExtensionLocator_locateExtensionProxies()
		{
			// Collects the accepted proxies; an empty directory or one with no matches yields an
			// empty array.
			IList list = new ArrayList();

            // Loop over candidate assemblies
            foreach (string f in Directory.GetFiles(fDirectory.getFile().getAbsolutePath(), "*.ext.dll"))
            {
                File candidateAssemblyFile = new File(f);
                try
				{
                    // detect if TargetFrameworkAttribute has core
                    String targetFramework = null;
                    try
                    {
                        // assemblies without the attribute are treated as .NET Framework
                        targetFramework = ".NETFramework";
                        // Opens the file as a PE image and reads only its metadata, so candidate
                        // assemblies are never loaded into the process here.
                        using (FileStream fs = System.IO.File.OpenRead(candidateAssemblyFile.getAbsolutePath()))
                        using (PEReader peReader = new PEReader(fs))
                        using (var reader = MetadataReaderProvider.FromMetadataImage(peReader.GetMetadata().GetContent()))
                        {
                            var mdReader = reader.GetMetadataReader(MetadataReaderOptions.Default);

                            foreach (var CAHandle in mdReader.CustomAttributes)
                            {
                                var CA = mdReader.GetCustomAttribute(CAHandle);
                                // Attributes the assembly defines itself (compiler-embedded ones) have a method definition as constructor: not the one looked for.
                                if (CA.Constructor.Kind != HandleKind.MemberReference || mdReader.GetMemberReference((MemberReferenceHandle)CA.Constructor).Parent.Kind != HandleKind.TypeReference) continue;
                                var MRef = mdReader.GetMemberReference((MemberReferenceHandle)CA.Constructor);
                                var TRef = mdReader.GetTypeReference((TypeReferenceHandle)MRef.Parent);
                                var name = mdReader.GetString(TRef.Name);

                                // Only the simple type name is compared; the namespace of the
                                // referenced attribute type is not checked.
                                if (name != null && name == "TargetFrameworkAttribute")
                                {
                                    var blobReader = mdReader.GetBlobReader(CA.Value);
                                    blobReader.ReadUInt16();    // means: 0x0001
                                    // Reads the attribute's first constructor argument, a
                                    // serialized string naming the target framework, and stops at
                                    // the first match.
                                    targetFramework = blobReader.ReadSerializedString();
                                    break;
                                }
                            }
                        }

                    } catch (Exception e)
                    {
                        // The error is reported but not rethrown, so the candidate still goes
                        // through the platform check below with the default value.
                        fFeedback.error(e);
                        // ignore, maybe filetype is wrong
                    }

                    // For example, a value beginning ".NETStandard" gives true, while the default
                    // ".NETFramework" gives false.
                    bool isCore = targetFramework != null && (targetFramework.StartsWith(".NETStandard") || targetFramework.StartsWith(".NETCore"));

                    // On a core runtime only Standard or Core assemblies are kept; on any other
                    // runtime those are skipped and every other assembly is kept.
                    bool isSkipAssembly = CoreCompat.IsRuntimeCore() != isCore;

                    if (isSkipAssembly)
                    {
                        getFeedback().debug("Skipping assembly " + candidateAssemblyFile.getName() + " due to incompatible platform: " + targetFramework);
                    } else
                    {

                        // Building the proxy is where InvalidExtensionException can arise; it is
                        // caught below and only that candidate is dropped.
                        AssemblyExtensionProxy proxy = new AssemblyExtensionProxy(getFeedback(), getLocalizer(), candidateAssemblyFile);
                        list.Add(proxy);
                    }
				}
				catch (InvalidExtensionException iee)
				{
					getFeedback().debug("candidate assembly file " + candidateAssemblyFile + " is not a legal extension", iee);
					// The user sees a message localized with the same localizer that is passed to
					// every proxy.
					fFeedback.warn(iee.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(getLocalizer()));
				}
				catch (Exception ex)
				{
					// mask exceptions and continue with other candidates
					getFeedback().debug("unexpected exception while loading candidate assembly " + candidateAssemblyFile, ex);
				}
			}
			// Copies the list into an array sized to its count, in directory listing order.
			return (IExtensionProxy[])SupportClass.ICollectionSupport.ToArray(list, new IExtensionProxy[list.Count]);
		}
	}
}

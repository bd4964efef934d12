using System;
using System.IO;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.text;

namespace com.melsabex.util.extension
{
	/// <summary>
	/// An extension assembly (*.ext.dll) found but not loaded: its META-INF/MANIFEST.MF embedded
	/// resource (<see cref="KExtensionConstants.kJarManifestPath"/>), read from the file without
	/// loading the assembly. The manifest is written as a jar manifest: "Key: value" lines, a
	/// line starting with a space continues the value above, and the main section ends at the
	/// first empty line.
	/// </summary>
	public class AssemblyExtensionProxy : IExtensionProxy
	{
		private const string kAttributeSeparator = ": ";

		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private ExtendedFile fFile;
		private PropertiesGlue fAttributes;
		private string fName;
		private string[] fDependencies;
		private Assembly fAssembly;
		private int fRank;

		/// <exception cref="InvalidExtensionException">
		/// when the file has no manifest, or the manifest no extension name or a version this
		/// code doesn't read
		/// </exception>
		public AssemblyExtensionProxy(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ExtendedFile assemblyFile)
		{
			fFeedback = feedback;
			fLocalizer = localizer;
			fFile = assemblyFile;
			string path = assemblyFile.getAbsolutePath();
			byte[] manifest;
			try
			{
				manifest = readManifestResource(path);
			}
			catch (Exception e)
			{
				throw new InvalidExtensionException("Unreadable extension assembly " + path, e, new FormattedLocalizableMessage("Extension_Invalid_Jar_File_Message", new string[] { path }));
			}
			if (manifest == null)
			{
				throw new InvalidExtensionException("No " + KExtensionConstants.kJarManifestPath + " in " + path, new FormattedLocalizableMessage("Extension_Invalid_Jar_File_Message", new string[] { path }));
			}
			fAttributes = parseManifest(manifest);
			fName = getRequiredAttribute(KExtensionConstants.kExtensionNameKey);
			string version = getAttribute(KExtensionConstants.kExtensionVersionKey);
			if (version != null)
			{
				int number;
				if (!int.TryParse(version, out number))
				{
					throw new InvalidExtensionException("Invalid extension version " + version + " in " + path, new FormattedLocalizableMessage("Extension_Invalid_Extension_Version_Message", new string[] { path, version }));
				}
				if (number != KExtensionConstants.kCurrentVersion)
				{
					throw new InvalidExtensionException("Unexpected extension version " + version + " in " + path, new FormattedLocalizableMessage("Extension_Unexpected_Extension_Version_Message", new string[] { path, version, IntegerGlue.toString(KExtensionConstants.kCurrentVersion) }));
				}
			}
			fDependencies = splitList(getAttribute(KExtensionConstants.kExtensionDependsKey));
		}

		public virtual string IExtensionProxy_getName()
		{
			return fName;
		}

		public virtual string IExtensionProxy_getType()
		{
			return getAttribute(KExtensionConstants.kExtensionTypeKey);
		}

		public virtual string[] IExtensionProxy_getDependencies()
		{
			return fDependencies;
		}

		public virtual IExtension IExtensionProxy_newInstance(IModuleFeedbackChannel feedback, ClassLoaderGlue parentClassLoader)
		{
			return new AssemblyExtension(this, feedback, fLocalizer, parentClassLoader);
		}

		public virtual string ITopologicalSortNode_getId()
		{
			return fName;
		}

		public virtual string[] ITopologicalSort_getDependencies()
		{
			return fDependencies;
		}

		public virtual void ITopologicalSort_setRank(int rank)
		{
			fRank = rank;
		}

		/// <returns>the extension assembly, loaded on the first call</returns>
		public virtual Assembly getAssembly()
		{
			lock (this)
			{
				if (fAssembly == null)
				{
					fAssembly = Assembly.LoadFrom(fFile.getAbsolutePath());
				}
				return fAssembly;
			}
		}

		public virtual ExtendedFile getFile()
		{
			return fFile;
		}

		/// <returns>the main attributes of the manifest</returns>
		public virtual PropertiesGlue getAttributes()
		{
			return fAttributes;
		}

		/// <returns>the trimmed value of the attribute; null when absent or empty</returns>
		public virtual string getAttribute(string key)
		{
			string value = fAttributes.getProperty(key);
			if (value == null)
			{
				return null;
			}
			value = value.Trim();
			return value.Length == 0 ? null : value;
		}

		/// <exception cref="InvalidExtensionException">when the attribute is absent</exception>
		public virtual string getRequiredAttribute(string key)
		{
			string value = getAttribute(key);
			if (value == null)
			{
				string path = fFile.getAbsolutePath();
				throw new InvalidExtensionException("Missing manifest attribute " + key + " in " + path, new FormattedLocalizableMessage("Extension_Missing_Required_Manifest_Attribute_Message", new string[] { path, key }));
			}
			return value;
		}

		/// <returns>the comma separated items, trimmed, empty ones left out</returns>
		internal static string[] splitList(string list)
		{
			if (list == null)
			{
				return new string[0];
			}
			ArrayListGlue items = new ArrayListGlue();
			string[] pieces = list.Split(new string[] { KExtensionConstants.kExtensionClassSeparator }, StringSplitOptions.None);
			for (int i = 0; i < pieces.Length; i++)
			{
				string piece = pieces[i].Trim();
				if (piece.Length > 0)
				{
					items.add(piece);
				}
			}
			string[] result = new string[items.size()];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = (string) items.getValue(i);
			}
			return result;
		}

		/// <returns>the bytes of the embedded manifest resource, or null when the assembly has none</returns>
		private static byte[] readManifestResource(string path)
		{
			using (FileStream stream = File.OpenRead(path))
			using (PEReader peReader = new PEReader(stream))
			{
				MetadataReader metadata = peReader.GetMetadataReader();
				foreach (ManifestResourceHandle handle in metadata.ManifestResources)
				{
					ManifestResource resource = metadata.GetManifestResource(handle);
					// Only resources embedded in this file have their bytes here.
					if (!resource.Implementation.IsNil || !KExtensionConstants.kJarManifestPath.Equals(metadata.GetString(resource.Name)))
					{
						continue;
					}
					PEMemoryBlock resources = peReader.GetSectionData(peReader.PEHeaders.CorHeader.ResourcesDirectory.RelativeVirtualAddress);
					BlobReader reader = resources.GetReader((int) resource.Offset, resources.Length - (int) resource.Offset);
					int length = reader.ReadInt32();
					return reader.ReadBytes(length);
				}
			}
			return null;
		}

		/// <returns>the attributes of the main section of the manifest</returns>
		internal static PropertiesGlue parseManifest(byte[] manifest)
		{
			PropertiesGlue attributes = new PropertiesGlue();
			string text = new UTF8Encoding(false).GetString(manifest);
			if (text.Length > 0 && text[0] == '\uFEFF')
			{
				text = text.Substring(1);
			}
			string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
			string key = null;
			StringBuilder value = null;
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				if (line.Length == 0)
				{
					if (key != null)
					{
						break;
					}
					continue;
				}
				if (line[0] == ' ' && key != null)
				{
					value.Append(line, 1, line.Length - 1);
					continue;
				}
				if (key != null)
				{
					attributes.setProperty(key, value.ToString());
					key = null;
				}
				int separator = line.IndexOf(kAttributeSeparator, StringComparison.Ordinal);
				if (separator > 0)
				{
					key = line.Substring(0, separator);
					value = new StringBuilder(line.Substring(separator + kAttributeSeparator.Length));
				}
				else if (line.EndsWith(":"))
				{
					key = line.Substring(0, line.Length - 1);
					value = new StringBuilder();
				}
			}
			if (key != null)
			{
				attributes.setProperty(key, value.ToString());
			}
			return attributes;
		}
	}
}

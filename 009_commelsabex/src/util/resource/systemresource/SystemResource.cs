using System;
using System.Text;
using System.IO;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.util.resource.systemresource
{
	/// <summary> SystemResource is a class that handles the parsing
	/// of a resource URI that is to be resolved via the
	/// system class loader glue (ie. via ClassLoaderGlue.getSystemResource,
	/// and getSystemResourceAsStream). The URI is very 
	/// similar to a file system URI.
	/// 
	/// e.g.
	/// resource-absolute-uri ::= "/" resource-relative-uri
	/// resource-relative-uri ::= resource-path["/"resource-name]
	/// resource-path ::= 	pkg-name
	/// 			|	pkg-name"/"resource-path 
	/// resource-name ::= resource-element
	/// pkg-name ::= pkg-element
	/// resource-element ::= character-string that corresponds to a valid java identifier chacracter string
	/// 
	/// Examples:
	/// /big/ugly/ox
	/// laugh/mom
	/// /name
	/// 
	/// 
	/// </summary>
	public class SystemResource
	{
		#region Fields
						private const System.String kSeparator = "/";
						private const System.String kEmptyString = "";
				
		private bool fIsAbsolute = false;
		
		private VectorGlue fPackages = new VectorGlue();
		
		private System.String fName = null;
		#endregion
		
		/// <summary>
		/// Fails only when both the URL lookup and the stream lookup return null.
		/// </summary>
		private void verifyResource()
		{
			if (ClassLoaderGlue.getSystemResource(getRelativeResource()) == null && ClassLoaderGlue.getSystemResourceAsStream(getRelativeResource()) == null)
			{
				// Lookups use the relative form, which has no leading slash.
				throw new InvalidSystemResourceException(new FormattedLocalizableMessage("Invalid_System_Resource_Element_Key", getRelativeResource()));
			}
		}
		
		public SystemResource(System.String name, bool shouldVerifyResource):this((SystemResource) null, name, shouldVerifyResource)
		{}
		
		public SystemResource(SystemResource resource, System.String name, bool shouldVerifyResource)
		{
			parse(name);
			// Parsing runs first, so the absolute flag from the name decides whether the parent
			// context applies.
			makeRelativeToResource(resource);
			if (shouldVerifyResource)
			{
				verifyResource();
			}
		}

		private static readonly char[] kValidResourceChars = new char[]{'.', '-'};
		
		/// <summary> Parses the specified name into the instance variables in the resource
		/// 
		/// </summary>
		/// <throws>  InvalidSystemResourceException if the specified name does not parse correctly </throws>
		private void  parse(System.String name)
		{
			// A null name parses as empty, giving no packages and a null name.
			if (name == null)
			{
				name = kEmptyString;
			}
			
			bool firstToken = true;
			bool hadSeparator = false;
			
			// Separators come back as tokens. Example: "/big/ugly/ox" makes the resource absolute,
			// with packages big and ugly and name ox.
			SupportClass.Tokenizer parser = new SupportClass.Tokenizer(name, kSeparator, true);
			
			while (parser.HasMoreTokens())
			{
				System.String token = parser.NextToken();
				bool isSeparator = token.Equals(kSeparator);
				if (isSeparator)
				{
					if (firstToken)
					{
						setAbsolute(true);
					}
					// Two separators in a row add an empty package, which fails validation. So
					// "a//b" throws.
					if (hadSeparator)
					{
						addPackage(kEmptyString);
					}
				}
				else
				{
					// Any token followed by another token is a package. So "a/" yields package a
					// and a null name.
					if (parser.HasMoreTokens())
					{
						addPackage(token);
					}
					else
					{
						setName(token);
					}
				}
				
				firstToken = false;
				hadSeparator = isSeparator;
			}
		}
		
		private void  makeRelativeToResource(SystemResource resource)
		{
			// If we are not absolute, but have a resource context, set us relative to 
			// that resource context.
			if (resource != null && !isAbsolute())
			{
				// The parent's packages are inserted at the front in their original order; the
				// parent's name is dropped. Example: "d.txt" against "/a/b/c.txt" becomes
				// "/a/b/d.txt".
				int targetIndex = 0;
				
				EnumerationGlue e = resource.fPackages.elements();
				while (e.hasMoreElements())
				{
					System.String pkg = (System.String) e.nextElement();
					fPackages.insertElementAt(pkg, targetIndex++);
				}
				// A relative name takes its absoluteness from the parent.
				setAbsolute(resource.isAbsolute());
			}
		}
		
		private void  setAbsolute(bool absolute)
		{
			fIsAbsolute = absolute;
		}
		
		public virtual bool isAbsolute()
		{
			return fIsAbsolute;
		}
		
		public virtual int getNumPackages()
		{
			return fPackages.size();
		}
		
		public virtual System.String getPackage(int index)
		{
			if (index < 0 || index >= fPackages.size())
			{
				// Valid indexes run from 0 to getNumPackages() - 1.
				throw new System.ArgumentException();
			}
			return (System.String) fPackages.elementAt(index);
		}
		
		private void  addPackage(System.String pkg)
		{
			if (!isValidJavaIdentifier(pkg))
			{
				throw new InvalidSystemResourceException(new FormattedLocalizableMessage("Invalid_System_Resource_Element_Key", pkg));
			}
			fPackages.add(pkg);
		}
		
		private bool isValidJavaIdentifier(System.String value)
		{
			// Package elements must be non-empty identifiers, so '.' and '-' are not allowed in
			// them.
			if (value == null || value.Length == 0)
			{
				return false;
			}
			if ( !CharacterGlue.isJavaIdentifierStart(value[0]))
			{
				return false;
			}
			for (int idx = 1; idx < value.Length; idx++)
			{
				if (!CharacterGlue.isJavaIdentifierPart(value[idx]))
				{
					return false;
				}
			}			
			return true;
		}
		
		public virtual System.String getName()
		{
			return fName;
		}
		
		private void  setName(System.String name)
		{
			if (!isValidResourceName(name))
			{
				throw new InvalidSystemResourceException(new FormattedLocalizableMessage("Invalid_System_Resource_Element_Key", name));
			}
			fName = name;
		}
		
		/// <summary>
		/// Names are looser than packages. They may start with any identifier-part character and
		/// may contain '.' and '-'.
		/// </summary>
		private bool isValidResourceName(System.String name)
		{
			if (name == null || name.Length == 0)
			{
				return false;
			}
			for (int i = 0; i < name.Length; i++)
			{
				if ( !isValidResourceCharacter(name[i]))
				{
					return false;
				}
			}
			return true;
		}
		
		private bool isValidResourceCharacter(char ch)
		{
			if (CharacterGlue.isJavaIdentifierPart(ch))
			{
				return true;
			}
			for (int i = 0; i < kValidResourceChars.Length; i++)
			{
				if (ch == kValidResourceChars[i])
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary> Returns an input stream for the resource</summary>
		public virtual Stream getInputStream()
		{
			return ClassLoaderGlue.getSystemResourceAsStream(getRelativeResource());
		}
		
		/// <summary> Returns a url for the resource</summary>
		public virtual Uri getURL()
		{
			return ClassLoaderGlue.getSystemResource(getRelativeResource());
		}
		
		/// <summary>
		/// Packages are joined with "/" and the name is appended without a leading slash. Example:
		/// packages a and b with name c.txt give "a/b/c.txt".
		/// </summary>
		public virtual System.String getRelativeResource()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			EnumerationGlue e = fPackages.elements();
			while (e.hasMoreElements())
			{
				System.String pkg = (System.String) e.nextElement();
				sb.Append(pkg); sb.Append(kSeparator);
			}
			if (fName != null)
			{
				sb.Append(fName);
			}
			return sb.ToString();
		}
		
		public  override System.String ToString()
		{
			// The absolute form adds a single leading slash to the relative form.
			if (isAbsolute())
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append(kSeparator);
				sb.Append(getRelativeResource());
				return sb.ToString();
			}
			return getRelativeResource();
		}
	}
}

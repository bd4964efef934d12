/*
 * Exposes a SystemResource as an IResource: location, URL and content stream all come from the
 * wrapped SystemResource, and readers and writers are built from it on each call. The localizer is
 * not used here and is only handed on to the writer.
 */
using System;
using System.IO;
using com.melsabex.util.resource.systemresource;
using com.melsabex.util.text;
namespace com.melsabex.util.resource
{
	public class SystemResourceBasedResource:IResource
	{
		private SystemResource fSource;
		private IStringLocalizer fLocalizer;
		
		/// <summary>
		/// Passing true makes the new SystemResource check that the name exists, so a missing
		/// resource throws InvalidSystemResourceException during construction.
		/// </summary>
		public SystemResourceBasedResource(System.String name, IStringLocalizer localizer):this(new SystemResource(name, true), localizer)
		{}
		public SystemResourceBasedResource(SystemResource source, IStringLocalizer localizer)
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(source != null);
			fSource = source;
			fLocalizer = localizer;
		}
		
		private IStringLocalizer getStringLocalizer()
		{
			return fLocalizer;
		}
		
		#region IResource Members

		public virtual bool IResource_isFileResource()
		{
			return false;
		}

		public virtual System.String IResource_getLocation()
		{
			return fSource.ToString();
		}

		public virtual Uri IResource_getURL()
		{
			return fSource.getURL();
		}

		public virtual Stream IResource_getContents()
		{
          return fSource.getInputStream();
		}

		public virtual StreamReader IResource_getSourceContents()
		{
			// No character reader is offered for this resource; callers get null and must read the
			// byte stream from IResource_getContents.
			return null;
		}

		public virtual IResourceReader IResource_getResourceReader()
		{
			return new SystemResourceBasedResourceReader(fSource);
		}

		public virtual IResourceWriter IResource_getResourceWriter()
		{
			return new SystemResourceBasedResourceWriter(fSource, getStringLocalizer());
		}
		#endregion
	}
}

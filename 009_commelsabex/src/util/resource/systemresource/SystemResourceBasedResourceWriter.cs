/*
 * Meets IResourceWriter for system resources, which cannot be written: locations resolve as they
 * do in the reader, but every request for a stream throws.
 */
using System;
using System.IO;
using com.melsabex.util.text;
namespace com.melsabex.util.resource.systemresource
{
	public class SystemResourceBasedResourceWriter:ASystemResourceBasedResource, IResourceWriter
	{
		private IStringLocalizer fLocalizer;
		public SystemResourceBasedResourceWriter(SystemResource source, IStringLocalizer localizer):base(source)
		{
			fLocalizer = localizer;
		}
		private IStringLocalizer getStringLocalizer()
		{
			return fLocalizer;
		}
        #region IResourceWriter Members

        public virtual System.String IResourceWriter_getResourceLocation(System.String name)
        {
            return getResourceLocation(name);
        }

        public virtual Stream IResourceWriter_getResource(System.String name)
        {
            // The IOException text comes from the localizer, so a null localizer given to the
            // constructor makes this call fail with a null reference instead.
            System.String message = getStringLocalizer().IStringLocalizer_getLocalizedString("Resource_Unable_To_Write_To_System_Resource_Message");
            throw new System.IO.IOException(message);
        }
        #endregion

    }
}

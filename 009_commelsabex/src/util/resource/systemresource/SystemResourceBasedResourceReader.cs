/*
 * Reads system resources by name through IResourceReader, resolving each name against the stored
 * base resource. Listing is not offered: supportsResourceLists always answers false, and
 * getResourceList always returns an empty array.
 */
using System;
using System.IO;

namespace com.melsabex.util.resource.systemresource
{
    public class SystemResourceBasedResourceReader : ASystemResourceBasedResource, IResourceReader
    {
        public SystemResourceBasedResourceReader(SystemResource source) : base(source)
        {
        }
		
        #region IResourceReader Members

        public virtual System.String IResourceReader_getResourceLocation(System.String name)
			{
				return getResourceLocation(name);
			}

        public virtual Stream IResourceReader_getResource(System.String name)
        {
            SystemResource resource = getRelativeResource(name);
            // Resolution skips verification, so nothing here checks that the resource exists
            // before its stream is requested.
            return resource.getInputStream();
        }

        public virtual bool IResourceReader_isPlatformSpecific(System.String name)
        {
            // Resource paths use '/' separators on every platform, whereas the file reader answers
            // true here.
            return false;
        }

        public virtual IResourceReader IResourceReader_getResourceReader(System.String name)
        {
            SystemResource resource = getRelativeResource(name);
            return new SystemResourceBasedResourceReader(resource);
        }

        public virtual bool IResourceReader_supportsResourceLists(System.String name)
        {
            return false;
        }

        public virtual System.String [] IResourceReader_getResourceList(System.String name)
        {
            return new System.String[0];
        }
        #endregion
    }
}

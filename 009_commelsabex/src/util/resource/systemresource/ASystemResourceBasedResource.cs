/*
 * Base for the system-resource readers and writers: it resolves names against one stored
 * SystemResource.
 */
using System;

namespace com.melsabex.util.resource.systemresource
{
	public abstract class ASystemResourceBasedResource
	{
		private SystemResource fResource;
		
		public ASystemResourceBasedResource(SystemResource source)
		{
			fResource = source;
		}
		
		protected internal virtual SystemResource getRelativeResource(System.String name)
		{
			// Passing false skips verification, so a missing resource is not reported here, and a
			// relative name takes on the base's packages and absoluteness.
			return new SystemResource(fResource, name, false);
		}
		
		protected internal virtual System.String getResourceLocation(System.String name)
		{
			SystemResource resource = getRelativeResource(name);
			return resource.ToString();
		}
	}
}

/*
 * Wraps a single metric path string with value semantics. Equality and hashing depend only on that
 * string, and externalization writes and reads it as one object.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util;
namespace com.melsabex.introscope.spec.server.appmap.impl
{
	public class AMetricPath:IMetricPath, ExternalizableGlue, SerializableGlue
	{
		public AMetricPath()
		{
		}
		public AMetricPath(System.String metricPath)
		{
			fMetricPath = metricPath;
		}
		
		public virtual System.String getMetricPath()
		{
			return fMetricPath;
		}
		
		public override System.String ToString()
		{
			return fMetricPath;
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			fMetricPath = (System.String) in_Renamed.readObject();
		}
		
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fMetricPath);
		}
		
		public  override int GetHashCode()
		{
			// Starts at 17 and folds in the path through HashCodeUtils, so the hash uses the same
			// field that Equals compares.
			int result = 17;
			result = HashCodeUtils.accumulateHashCode(result, fMetricPath);
			return result;
		}
		public  override bool Equals(System.Object obj)
		{
			if (obj == null)
				return false;
			bool result = false;
			// The same reference returns true at once. Otherwise only AMetricPath instances,
			// subclasses included, can compare equal.
			if (this == obj)
			{
				result = true;
			}
			else if (obj is AMetricPath)
			{
				AMetricPath toCompare = (AMetricPath) obj;
				// Two null paths count as equal and a single null path as unequal, so the later
				// string Equals call never gets a null receiver.
				if (fMetricPath == null && toCompare.fMetricPath == null)
				{
					result = true;
				}
				else if (fMetricPath == null || toCompare.fMetricPath == null)
				{
					result = false;
				}
                else if (fMetricPath.Equals(toCompare.fMetricPath))
				{
					result = true;
				}
			}
			return result;
		}
		private System.String fMetricPath;
	}
}

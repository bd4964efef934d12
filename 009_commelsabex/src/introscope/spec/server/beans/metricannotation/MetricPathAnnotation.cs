/*
 * Pairs a metric path prefix with an annotation map and carries the pair through the
 * externalizable stream. The stream constructor reads the prefix and then the map, and
 * writeExternal writes them in that same order, so the two must change together. Equality compares
 * the path and the map entries, while the hash and the string form come from the path alone.
 */
using MetricPrefix = com.melsabex.introscope.spec.metric.MetricPrefix;
using IConstructorExternalizable = com.melsabex.util.io.IConstructorExternalizable;
using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
using MetricPathAnnotation = com.melsabex.introscope.spec.server.beans.metricannotation.MetricPathAnnotation;

namespace com.melsabex.introscope.spec.server.beans.metricannotation
{
	public class MetricPathAnnotation:IConstructorExternalizable
	{
		private MetricPrefix fESEFullPath;
		private MapGlue fAnnotation;
		
		/// <summary>
		/// The read order here must match writeExternal: the prefix object first, then the map
		/// object.
		/// </summary>
		public MetricPathAnnotation(ObjectInputGlue in_Renamed):this((MetricPrefix) in_Renamed.readObject(), (MapGlue) in_Renamed.readObject())
		{
		}
		
		
		public MetricPathAnnotation(MetricPrefix path, MapGlue annotation):base()
		{
			fAnnotation = annotation;
			fESEFullPath = path;
		}
		
		public virtual MapGlue getAnnotation()
		{
			return fAnnotation;
		}
		
		public virtual MetricPrefix getESEFullPath()
		{
			return fESEFullPath;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj is MetricPathAnnotation)
			{
				MetricPathAnnotation o = (MetricPathAnnotation) obj;
				// Entry sets of equal size where one contains every entry of the other hold the
				// same entries, so two annotations with the same key/value pairs are equal
				// whatever their insertion order.
				return o.fESEFullPath.Equals(fESEFullPath) && fAnnotation.size() == o.fAnnotation.size() && fAnnotation.entrySet().containsAll(o.fAnnotation.entrySet());
			}
			return base.Equals(obj);
		}
		
		public override int GetHashCode()
		{
			// Hashing on the path alone stays consistent with Equals, because equal objects always
			// have equal paths.
			return fESEFullPath.GetHashCode();
		}
		
		public override System.String ToString()
		{
			return fESEFullPath.getFullPathURL();
		}
		
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fESEFullPath);
			out_Renamed.writeObject(fAnnotation);
		}
	}
}

/*
 * Matches a property name only when its text equals the stored name exactly. The comparison is
 * String.Equals on two strings, which is ordinal and case-sensitive, and a null argument returns
 * false. The stored name is the only serialized state and is written and read as one object. The
 * no-argument constructor leaves it null until readExternal runs, and matches would throw on the
 * null stored name before then.
 */
using IPropertySpecifier = com.melsabex.introscope.spec.server.api.IPropertySpecifier;
using CharSequenceGlue = com.melsabex.dotnetglue.java.lang.CharSequenceGlue;
using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
using MatchExactPropertySpecifier = com.melsabex.introscope.spec.server.beans.properties.specifiers.MatchExactPropertySpecifier;

namespace com.melsabex.introscope.spec.server.beans.properties.specifiers
{

	public class MatchExactPropertySpecifier:IPropertySpecifier, ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 1344565368824752951L;

		private System.String fPropertyName;
		
		public MatchExactPropertySpecifier()
		{
		}
		
		public MatchExactPropertySpecifier(System.String propertyName)
		{
			fPropertyName = propertyName;
		}
		
		public virtual System.String getPropertyName()
		{
			return fPropertyName;
		}
		
		public virtual bool matches(CharSequenceGlue propertyName)
		{
			// Compares the stored string with the text of the given CharSequenceGlue.
			return propertyName != null && fPropertyName.Equals(propertyName.ToString());
		}
		
		public override System.String ToString()
		{
			// Returns the bare name, so inside an OR specifier the output reads like "a OR b".
			return getPropertyName();
		}
		
		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fPropertyName);
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			fPropertyName = (System.String) in_Renamed.readObject();
		}
	}
}

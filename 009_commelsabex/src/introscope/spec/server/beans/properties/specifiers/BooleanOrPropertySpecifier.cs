/*
 * Combines several property specifiers with OR. matches tries members in array order and returns
 * true at the first one that matches; it returns false when none match, including for an empty
 * array. ToString joins the members with " OR ", and the whole array is written and read as a
 * single object. The no-argument constructor leaves the array null until readExternal runs, and
 * matches or ToString would throw on it before then.
 */
using IPropertySpecifier = com.melsabex.introscope.spec.server.api.IPropertySpecifier;
using CharSequenceGlue = com.melsabex.dotnetglue.java.lang.CharSequenceGlue;
using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
using BooleanOrPropertySpecifier = com.melsabex.introscope.spec.server.beans.properties.specifiers.BooleanOrPropertySpecifier;

namespace com.melsabex.introscope.spec.server.beans.properties.specifiers
{

	public class BooleanOrPropertySpecifier:IPropertySpecifier, ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 3064857025775473066L;

		private IPropertySpecifier[] fSpecifiers;

		
		public BooleanOrPropertySpecifier()
		{
		}
		
		public BooleanOrPropertySpecifier(IPropertySpecifier[] specifiers)
		{
			fSpecifiers = specifiers;
		}
		
		public virtual bool matches(CharSequenceGlue propertyName)
		{
			// Members after the first match are never consulted, so their order affects only how
			// much work is done, not the result.
			for (int i = 0; i < fSpecifiers.Length; i++)
			{
				if (fSpecifiers[i].matches(propertyName))
					return true;
			}
			return false;
		}
		
		public override System.String ToString()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			
			// The first member gets no separator, so [a, b, c] prints as "a OR b OR c" and an
			// empty array prints as "".
			if (fSpecifiers.Length > 0)
			{
				result.Append(fSpecifiers[0]);
			}
			
			for (int i = 1; i < fSpecifiers.Length; i++)
			{
				result.Append(" OR ");
				result.Append(fSpecifiers[i]);
			}
			
			return result.ToString();
		}
		
		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fSpecifiers);
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			fSpecifiers = (IPropertySpecifier[]) in_Renamed.readObject();
		}
	}
}

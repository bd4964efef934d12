/*
 * Records one property change as a state code (added, removed or changed) together with a name, a
 * new value and, for changes, the old value. The factory methods fix the state. The public
 * no-argument constructor leaves every field unset so readExternal can fill them. readExternal and
 * writeExternal use the same order: state int, name, value, old value. Equality checks all four
 * fields, while the hash uses only the name and the state.
 */
using System;
using com.melsabex.introscope;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.spec.server.beans.properties;
using StringBuilder = System.Text.StringBuilder;

namespace com.melsabex.introscope.spec.server.beans.properties
{
	public class PropertyEvent:ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = -2828287268716354826L;
		
		/// <summary>
		/// These codes are compared directly by the is...Event methods and written as plain ints,
		/// so changing a number makes previously written events read back as a different state.
		/// </summary>
		public const int kAdded = 1;
		public const int kRemoved = 3;
		public const int kChanged = 5;
		
		public static readonly PropertyEvent[] kEmptyPropertyEventArray = new PropertyEvent[0];
		
		private System.String fName;
		private System.String fOldValue;
		private System.String fValue;
		private int fState;
		
		/// <summary> Fields fName, fOldValue, fValue and fState must be assigned when using this
		/// constructor.
		/// </summary>
		public PropertyEvent():base()
		{
		}
		
		/// <summary>
		/// Private so that, outside readExternal, only the three factories set fState, each to one
		/// of the defined codes.
		/// </summary>
		private PropertyEvent(int state, System.String name, System.String value_Renamed, System.String oldValue):base()
		{
			this.fState = state;
			this.fName = name;
			this.fValue = value_Renamed;
			this.fOldValue = oldValue;
		}
		
		public static PropertyEvent createAddedEvent(System.String name, System.String value_Renamed)
		{
			return new PropertyEvent(kAdded, name, value_Renamed, null);
		}
		
		public static PropertyEvent createRemovedEvent(System.String name, System.String value_Renamed)
		{
			// Like the added event, this keeps the given value in fValue and leaves the old value
			// null.
			return new PropertyEvent(kRemoved, name, value_Renamed, null);
		}
		
		public static PropertyEvent createChangedEvent(System.String name, System.String value_Renamed, System.String oldValue)
		{
			return new PropertyEvent(kChanged, name, value_Renamed, oldValue);
		}
		
		public virtual System.String getPropertyName()
		{
			return fName;
		}
		
		public virtual System.String getOldPropertyValue()
		{
			return fOldValue;
		}
		
		public virtual System.String getPropertyValue()
		{
			return fValue;
		}
		
		public virtual bool isAddedEvent()
		{
			return fState == kAdded;
		}
		
		public virtual bool isRemovedEvent()
		{
			return fState == kRemoved;
		}
		
		public virtual bool isChangedEvent()
		{
			return fState == kChanged;
		}
		
		public virtual int getState()
		{
			return fState;
		}
		
		public override bool Equals(System.Object o)
		{
			
			if (o == null)
				return false;
			
			if (!(o is PropertyEvent))
				return false;
			
			PropertyEvent p = (PropertyEvent) o;
			
			if (getState() != p.getState())
				return false;
			
			// fName is dereferenced without a null check, so Equals needs a non-null name; the two
			// value fields below are null-checked instead.
			if (!getPropertyName().Equals(p.getPropertyName()))
				return false;
			
			// A null value matches only another null, and a non-null value must be string-equal;
			// the old value is handled the same way.
			if (getPropertyValue() == null)
			{
				if (p.getPropertyValue() != null)
					return false;
			}
			else if (!getPropertyValue().Equals(p.getPropertyValue()))
				return false;
			
			if (getOldPropertyValue() == null)
			{
				if (p.getOldPropertyValue() != null)
					return false;
			}
			else if (!getOldPropertyValue().Equals(p.getOldPropertyValue()))
				return false;
			
			return true;
		}
		
		public override int GetHashCode()
		{
			// Events that differ only in their values share a hash, which Equals permits. The same
			// name as added (1) and removed (3) usually hashes differently because the state is
			// XORed in.
			return fName.GetHashCode() ^ fState;
		}
		
		public override System.String ToString()
		{
			// Any state other than kAdded or kRemoved, including an unexpected int read from a
			// stream, prints as "Changed ".
			System.String output = getState() == kAdded ? "Added " : getState() == kRemoved ? "Removed " : "Changed ";
			StringBuilder sb = new StringBuilder();
			sb.Append(output);
			sb.Append(getPropertyName());
			sb.Append("=");
			sb.Append(getPropertyValue());
			// The old value is appended only when present; createChangedEvent("port", "80",
			// "8080") prints as "Changed port=80 (8080)".
			if (getOldPropertyValue() != null)
			{
				sb.Append(" (");
				sb.Append(getOldPropertyValue());
				sb.Append(")");
			}
			return sb.ToString();
		}
		
		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			// Must mirror writeExternal: one int, then three string objects, in this order.
			fState = in_Renamed.readInt();
			fName = (System.String) in_Renamed.readObject();
			fValue = (System.String) in_Renamed.readObject();
			fOldValue = (System.String) in_Renamed.readObject();
		}
		
		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fState);
			out_Renamed.writeObject(fName);
			out_Renamed.writeObject(fValue);
			out_Renamed.writeObject(fOldValue);
		}
		
		public virtual bool getPropertyValueAsBoolean()
		{
			// Parsing of fValue is left entirely to BooleanGlue.valueOf.
			return BooleanGlue.valueOf(fValue).booleanValue();
		}
	}
}

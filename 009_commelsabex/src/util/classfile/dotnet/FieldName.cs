/*
 * Holds an interned .NET field name with an optional slot signature, where null means the field
 * has no signature. Equality and hashing cover both the name and the signature.
 */
using System;

namespace com.melsabex.util.classfile.dotnet
{
	public class FieldName : IFieldName
	{
		public static FieldName getFieldName(string name)
		{
			return new FieldName(name, null);
		}
		public static FieldName getFieldName(string name, ISlotSignature signature)
		{
			return new FieldName(name, signature);
		}
		private FieldName(string name, ISlotSignature signature)
		{
			this.fName = string.Intern(name);
			this.fSignature = signature;
		}
		public string getNameString()
		{
			return this.fName;
		}
		public bool hasSignature()
		{
			return this.fSignature != null;
		}
		public ISlotSignature getSignature()
		{
			return this.fSignature;
		}
		public override string ToString()
		{
			return this.getNameString();
		}
		public override bool Equals(object o)
		{
			if (this == o)
			{
				return true;
			}
			if (o is FieldName)
			{
				FieldName fieldName = o as FieldName;
				// Names must match, and either both sides lack a signature or both have equal
				// ones, so a field with a signature never equals the same name without one.
				return this.fName.Equals(fieldName.fName) && this.hasSignature() == fieldName.hasSignature() && (!this.hasSignature() || this.getSignature().Equals(fieldName.getSignature()));
			}
			return false;
		}
		public override int GetHashCode()
		{
			// The hash mixes the name and the signature, starting from 17, which are the same two
			// values Equals compares.
			int hash = 17;
			hash = HashCodeUtils.accumulateHashCode(hash, this.fName);
			return HashCodeUtils.accumulateHashCode(hash, this.fSignature);
		}
		private readonly string fName;
		private readonly ISlotSignature fSignature;
	}
}

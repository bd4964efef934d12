/*
 * Base for named property keys that carry only a name. ToString and name() return it, the
 * Externalizable methods read and write it, and Equals and GetHashCode use it together with the
 * runtime type, so two separate keys of the same subclass with the same name compare equal.
 */
using System;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.introscope.spec.server.appmap.impl
{


	public abstract class AAppMapPropertyEnum : IAppMapProperty
	{

		public override String ToString()
		{
			return fName;
		}
		/// <seealso cref="ExternalizableGlue.readExternal"></seealso>
		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			fName = (String) in_Renamed.readObject();
		}
		/// <seealso cref="ExternalizableGlue.writeExternal"></seealso>
		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fName);
		}
		public override bool Equals(System.Object obj)
		{
			if (this == obj)
				return true;
			if (obj == null)
				return false;
			if (GetType() != obj.GetType())
				return false;
			AAppMapPropertyEnum other = (AAppMapPropertyEnum) obj;
			if (fName == null)
			{
				if (other.fName != null)
					return false;
			}
			else if (!fName.Equals(other.fName))
				return false;
			return true;
		}

		public override int GetHashCode()
		{
			// The hash is 31 plus the name's hash, or 31 for a null name; it depends only on the
			// name, consistent with Equals.
			int lPrime = 31;
			int lResult = 1;
			lResult = lPrime * lResult + ((fName == null) ? 0 : fName.GetHashCode());
			return lResult;
		}


		public AAppMapPropertyEnum()
		{
		}

		protected internal AAppMapPropertyEnum(String name)
		{
			fName = name;
		}

		public virtual String name()
		{
			return fName;
		}
		private String fName;
	}
}

/*
 * Describes one ID parameter by name, type, pattern, original value, action, name type and two
 * case-sensitivity flags. Equals and GetHashCode rest on name, type and the flags, while
 * hasChanged compares the remaining values of two params that are already equal;
 * ABizObject.hasChanged pairs params this way. newInstance gives a separate copy, and
 * writeExternal and readExternal stream a version int and then every field in a fixed order.
 */
using System;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{
	public class BizObjectIDParam : ExternalizableGlue, SerializableGlue
	{

		private int action;

		/// <summary>
		/// Strings start empty rather than null; only setPattern keeps that up when given null, and
		/// the other setters store null as passed.
		/// </summary>
		private string name = "";

		private string type = "";

		private string pattern = "";

		private string originalValue = "";

		private int nameType;

		private bool nameCaseSensitive;

		private bool valueCaseSensitive;


		/// <summary>
		/// Written ahead of the fields and replaced by the value read in readExternal.
		/// </summary>
		private int fVersion = 1;
		
		public BizObjectIDParam()
		{
		}
		
		/// <summary>
		/// Copies every field, including both case-sensitivity flags.
		/// </summary>
		public static BizObjectIDParam newInstance(BizObjectIDParam idParam)
		{
		  BizObjectIDParam param = new BizObjectIDParam();
		  param.setAction(idParam.getAction());
		  param.setName(idParam.getName());
		  param.setType(idParam.getType());
		  param.setOriginalValue(idParam.getOriginalValue());
		  param.setPattern(idParam.getPattern());
		  param.setNameType(idParam.getNameType());
		  param.setNameCaseSensitive(idParam.isNameCaseSensitive());
		  param.setValueCaseSensitive(idParam.isValueCaseSensitive());
		  return param;
		}
		
		public virtual string getName()
		{
		  return name;
		}

		public virtual void setName(string name)
		{
		  this.name = name;
		}
		
		public virtual string getType()
		{
		  return type;
		}

		public virtual void setType(string type)
		{
		  this.type = type;
		}

		public virtual int getNameType()
		{
		  return nameType;
		}

		public virtual void setNameType(int nameType)
		{
		  this.nameType = nameType;
		}

		public virtual int getAction()
		{
		  return action;
		}

		public virtual void setAction(int action)
		{
		  this.action = action;
		}

		public virtual string getPattern()
		{
		  return pattern;
		}

		public virtual void setPattern(string p)
		{
			// Maps null to the empty string, so a null passed here reads back as an empty pattern.
			pattern = (p == null) ? "" : p;
		}

		public virtual string getOriginalValue()
		{
		  return originalValue;
		}

		public virtual void setOriginalValue(string originalValue)
		{
		  this.originalValue = originalValue;
		}

		public virtual void setNameCaseSensitive(bool caseSensitive)
		{
		  nameCaseSensitive = caseSensitive;
		}

		public virtual bool isNameCaseSensitive()
		{
		  return nameCaseSensitive;
		}

		public virtual void setValueCaseSensitive(bool caseSensitive)
		{
		  valueCaseSensitive = caseSensitive;
		}

		public virtual bool isValueCaseSensitive()
		{
		  return valueCaseSensitive;
		}

		public virtual bool hasChanged(BizObjectIDParam other)
		{
			// Calling this with a param that isn't Equals throws, with both type-name pairs in the
			// message, so callers check Equals first.
			if (!Equals(other))
			{
				throw new Exception("Unequal objects cannot be compared this.type-this.name : other.type-other.name " + getType() + "-" + getName() + ":" + other.getType() + "-" + other.getName());
			}
			// True if the name type, action, original value, pattern or either flag differs. The
			// flags are part of Equals too, so for equal params they always match and only the
			// first four can report a change.
			return other.getNameType() != getNameType() || other.getAction() != getAction() || !areObjectsEqual(other.getOriginalValue(), getOriginalValue()) || !areObjectsEqual(other.getPattern(), getPattern()) || other.isNameCaseSensitive() != isNameCaseSensitive() || !(other.isValueCaseSensitive() == isValueCaseSensitive());
		}

		public override bool Equals(object o)
		{
			if (o == this)
			{
				return true;
			}
			if (o == null || !(o is BizObjectIDParam))
			{
				return false;
			}
			var param = (BizObjectIDParam)o;
			// Name and type are compared null-safely through areObjectsEqual; action, name type,
			// pattern and original value take no part.
			if (areObjectsEqual(param.getName(), getName()) && areObjectsEqual(param.getType(), getType()) && param.isNameCaseSensitive() == isNameCaseSensitive() && param.isValueCaseSensitive() == isValueCaseSensitive())
			{
        return true;
			}
			return false;
		}

		protected internal virtual bool areObjectsEqual(object o1, object o2)
		{
			if (o1 == null && o2 == null || o1 != null && o2 != null && o1.Equals(o2))
			{
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			int result = 437;
			// Needs a non-null name and type, since a null one throws here. Equal params share
			// name and type, so they get equal hashes.
			int f1 = this.getName().GetHashCode();
			int f2 = this.getType().GetHashCode();
			result += f1 ^ SupportClass.URShift(f1, 32);
			result += f2 ^ SupportClass.URShift(f2, 32);
			return result;
		}

		public virtual void readExternal(ObjectInputGlue in_Renamed)
		{
			// Same order as writeExternal: version, name, type, pattern, original value, action,
			// name type, name flag, value flag.
			fVersion = in_Renamed.readInt();				
			name = in_Renamed.readUTF();
			type = in_Renamed.readUTF();
			pattern = in_Renamed.readUTF();
			originalValue = in_Renamed.readUTF();
			action = in_Renamed.readInt();
			nameType = in_Renamed.readInt();
			nameCaseSensitive = in_Renamed.readBoolean();
			valueCaseSensitive = in_Renamed.readBoolean();
		}

		public virtual void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fVersion);		
			out_Renamed.writeUTF(name);
			out_Renamed.writeUTF(type);
			out_Renamed.writeUTF(pattern);
			out_Renamed.writeUTF(originalValue);
			out_Renamed.writeInt(action);
			out_Renamed.writeInt(nameType);
			out_Renamed.writeBoolean(nameCaseSensitive);
			out_Renamed.writeBoolean(valueCaseSensitive);
		}

	}

}
